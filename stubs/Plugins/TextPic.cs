// Stand-in for Unity UI Extensions' TextPic (a Text with hyperlinks): onHrefClick is the event its
// link clicks raise.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text
    {
        public class HrefClickEvent : UnityEvent<string>
        {
        }

        public HrefClickEvent onHrefClick { get; } = new HrefClickEvent();
    }
}
