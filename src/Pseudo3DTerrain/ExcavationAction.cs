/*
 * Records one dig at a grid position and radius, with float grids captured before and after.
 */
using System;
using UnityEngine;

namespace Pseudo3DTerrain
{
    [Serializable]
    public class ExcavationAction
    {
        public Vector2Int Position;
        public int Radius;
        public float[,] BeforeState;
        public float[,] AfterState;
    }
}
