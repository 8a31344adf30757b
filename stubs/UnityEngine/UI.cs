// Stand-in for the Unity engine: the UI components (namespace UnityEngine.UI) as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        /// <summary>
        /// For the host: called whenever a Text changes, so that it can draw each text shown.
        /// </summary>
        public static Action onTextChanged;

        private string text_;

        public string text
        {
            get { return text_; }
            set
            {
                text_ = value;
                if (onTextChanged != null)
                {
                    onTextChanged();
                }
            }
        }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners_ = new List<Action>();

            public void AddListener(Action call)
            {
                listeners_.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in listeners_.ToArray())
                {
                    call();
                }
            }
        }

        private readonly ButtonClickedEvent on_click_ = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return on_click_; }
        }
    }
}
