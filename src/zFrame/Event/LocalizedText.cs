/*
 * Holds one text in Chinese and English, editable as multi-line fields, and picks the one for a
 * given GameManager.Language.
 */
using System;
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 本地化文本数据结构
    /// </summary>
    [Serializable]
    public class LocalizedText
    {
        [TextArea(2, 4)]
        public string chinese;
        
        [TextArea(2, 4)]
        public string english;
        
        /// <summary>
        /// 根据语言获取文本内容
        /// </summary>
        /// <param name="language">语言枚举</param>
        /// <returns>对应语言的文本</returns>
        public string GetText(GameManager.Language language)
        {
            // Any language other than English, including values not listed here, gets the Chinese
            // text; an empty field is returned as it is.
            return language switch
            {
                GameManager.Language.Chinese => chinese,
                GameManager.Language.English => english,
                _ => chinese  // 默认中文
            };
        }
        
        /// <summary>
        /// 检查文本是否有效
        /// </summary>
        /// <returns>是否有有效文本</returns>
        public bool IsValid()
        {
            // Requires both translations, so a text filled in only one language is reported
            // invalid.
            return !string.IsNullOrEmpty(chinese) && !string.IsNullOrEmpty(english);
        }
    }
}
