/*
 * Shows a modal message box in one of two layouts: a single button, or an OK and Cancel pair. The
 * Show overloads store the click handlers in fields, fill in the texts and switch on the matching
 * buttons before activating the box. Each click method hides the box and then runs whatever was
 * stored. A handler can be a plain callback, or a coroutine factory that runs on the scene
 * loader's object.
 */
using UnityEngine;

using System;

using System.Collections;

using UnityEngine.UI;
namespace SGameFirstPass
{
    public class MessageBoxUI : MonoBehaviour
    {

        public Text message;

        // 按钮
        public Button SingleButton;
        public Button OkButton;
        public Button CancelButton;
        // 文本
        public Text buttonText;

        public Text OkButtonText;

        public Text CancelButtonText;

        public delegate void OnClickDelegate();
        public delegate IEnumerator OnClickCoroutineDelegate(params object[] _args);

        /// <summary>
        /// Together with mOnClickCoroutineArgs, this is kept until the click. The single-button
        /// overloads set either this or mOnClick and clear the other.
        /// </summary>
        OnClickCoroutineDelegate mOnClickCoroutine;

        OnClickDelegate mOnClick;

        Action mOnOkClick;

        Action mOnCancelClick;

        object[] mOnClickCoroutineArgs;

        public void Show(string msgStr, string buttenStr, OnClickCoroutineDelegate onClickCoroutine, params object[] onClickCoroutineArgs)
        {
            mOnClickCoroutine = onClickCoroutine;
            mOnClickCoroutineArgs = onClickCoroutineArgs;
            mOnClick = null;

            Show(msgStr, buttenStr);
        }

        public void Show(string msgStr, string buttenStr, OnClickDelegate onClick)
        {
            mOnClick = onClick;
            mOnClickCoroutine = null;

            Show(msgStr, buttenStr);
        }

        /// <summary>
        /// Both single-button overloads call this after storing their handler. It hides the OK and
        /// Cancel pair and activates the box last.
        /// </summary>
        void Show(string msgStr, string buttenStr)
        {
            message.text = msgStr;

            // 按钮
            SingleButton.gameObject.SetActive(true);

            OkButton.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            // 文本
            buttonText.enabled = true;
            buttonText.text = buttenStr;

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clearing the coroutine factory stops one stored by an earlier single-button Show from
        /// starting on OK or Cancel.
        /// </summary>
        public void Show(string msgStr, string buttenYesStr, string buttenNoStr, Action onOkClick, Action onCancelClick)
        {
            mOnOkClick = onOkClick;
            mOnCancelClick = onCancelClick;
            mOnClickCoroutine = null;

            message.text = msgStr;

            // 按钮          
            SingleButton.gameObject.SetActive(false);

            OkButton.gameObject.SetActive(true);
            CancelButton.gameObject.SetActive(true);

            // 文本
            OkButtonText.enabled = true;
            OkButtonText.text = buttenYesStr;

            CancelButtonText.enabled = true;
            CancelButtonText.text = buttenNoStr;


            this.gameObject.SetActive(true);
        }

        public void OnClick()
        {
            // The box is hidden before the handler runs, so a handler that calls Show again leaves
            // the new box visible.
            this.gameObject.SetActive(false);
            if (mOnClickCoroutine != null)
            {
                // Unity cannot start a coroutine on an inactive object, and this one was just
                // deactivated. So the factory is called here and its enumerator runs on the scene
                // loader's component.
                InitSceneLoader.g_init_scene_loader.StartCoroutine(mOnClickCoroutine(mOnClickCoroutineArgs));
            }
            if (mOnClick != null)
            {
                mOnClick();
            }

        }

        public void OnOkClick()
        {
            this.gameObject.SetActive(false);
            if (mOnClickCoroutine != null)
            {
                InitSceneLoader.g_init_scene_loader.StartCoroutine(mOnClickCoroutine(mOnClickCoroutineArgs));
            }
            if (mOnOkClick != null)
            {
                mOnOkClick();
            }

        }

        public void OnCancelClick()
        {
            this.gameObject.SetActive(false);
            if (mOnClickCoroutine != null)
            {
                InitSceneLoader.g_init_scene_loader.StartCoroutine(mOnClickCoroutine(mOnClickCoroutineArgs));
            }
            if (mOnCancelClick != null)
            {
                mOnCancelClick();
            }

        }

        /// <summary>
        /// Hides the box without running any handler. The stored handlers are kept.
        /// </summary>
        public void Close()
        {
            this.gameObject.SetActive(false);
        }
    }
}
