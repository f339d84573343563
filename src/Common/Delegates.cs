/*
 * Gives each message kind its own static event: every subclass passes itself as TChannel, so each
 * closed generic type has separate static Get and Send members. Setting Send calls every handler
 * subscribed to Get with the value, synchronously on the setting thread. If nothing is subscribed,
 * the value is dropped.
 */
using System;
using soldavik.Models;

namespace soldavik.Common
{
    /// <summary>
    /// 消息通道：Send 赋值即把消息交给每个 Get 订阅者
    /// </summary>
    public class DelegateChannel<TChannel, T>
    {
        /// <summary>
        /// Static, so a subscriber stays reachable for the life of the process unless it removes
        /// its handler.
        /// </summary>
        public static event Action<T> Get;

        public static T Send
        {
            set { Get?.Invoke(value); }
        }
    }

    /// <summary>
    /// These four channels all carry a string, but each has a distinct TChannel, so their
    /// subscribers stay separate.
    /// </summary>
    public class Delegate_PlayStopped : DelegateChannel<Delegate_PlayStopped, string> { }
    public class Delegate_PlayAnchorStopped : DelegateChannel<Delegate_PlayAnchorStopped, string> { }
    public class Delegate_DialoguePlayStopped : DelegateChannel<Delegate_DialoguePlayStopped, string> { }
    public class Delegate_WorksPlayStopped : DelegateChannel<Delegate_WorksPlayStopped, string> { }
    public class Delegate_DubbingAnchor : DelegateChannel<Delegate_DubbingAnchor, DubbingAnchorModel> { }
    public class Delegate_DubbingAnchorSample : DelegateChannel<Delegate_DubbingAnchorSample, DubbingAnchorSampleModel> { }
    public class Delegate_BackgroundMusic : DelegateChannel<Delegate_BackgroundMusic, BackgroundMusicModel> { }
    public class Delegate_BackgroundMusic_ : DelegateChannel<Delegate_BackgroundMusic_, BackgroundMusicModel> { }
    public class Delegate_Text : DelegateChannel<Delegate_Text, string> { }
    public class Delegate_Anchor : DelegateChannel<Delegate_Anchor, Edit_Anchor> { }
    public class Delegate_TransferData : DelegateChannel<Delegate_TransferData, TransferData> { }
}
