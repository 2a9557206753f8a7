/*
 * Payload announcing a language switch, holding the new and previous GameManager.Language under
 * GameEvent.LanguageChanged.
 */
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 语言切换事件参数
    /// </summary>
    public class LanguageEventArgs : BaseEventArgs
    {
        /// <summary>
        /// 新语言
        /// </summary>
        public GameManager.Language NewLanguage { get; private set; }
        
        /// <summary>
        /// 旧语言
        /// </summary>
        public GameManager.Language OldLanguage { get; private set; }
        
        /// <summary>
        /// Note the argument order: new language first, then old.
        /// </summary>
        public LanguageEventArgs Config(GameManager.Language newLanguage, GameManager.Language oldLanguage)
        {
            EventType = GameEvent.LanguageChanged;
            NewLanguage = newLanguage;
            OldLanguage = oldLanguage;
            return this;
        }
        
        public override void Dispose()
        {
            base.Dispose();
            // Both languages reset to Chinese, so a disposed instance reads as a switch from
            // Chinese to Chinese rather than as empty.
            NewLanguage = GameManager.Language.Chinese;
            OldLanguage = GameManager.Language.Chinese;
        }
    }
}
