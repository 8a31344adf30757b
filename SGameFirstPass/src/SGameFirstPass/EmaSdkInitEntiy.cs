/*
 * Stores five callbacks set together by register_init and runs one for each SDK answer. Each
 * public method is named after the method that the Android side targets by message, so renaming a
 * method stops its answer from arriving. Each handler logs the message text, otherwise ignores it,
 * and then calls its delegate without a null check. register_init must therefore run before the
 * first answer comes.
 */
using System;
using UnityEngine;

namespace SGameFirstPass
{
    /// <summary>
    /// Receives the SDK's answers, which the Android side sends by message to the GameObject of
    /// this name, and hands each to the callback that StartGame registered.
    /// </summary>
    public class EmaSdkInitEntiy : MonoBehaviour
    {
        private Action on_init_success_;
        private Action on_init_fail_;
        private Action on_permission_success_;
        private Action on_permission_fail_;
        private Action on_permission_reject_;

        /// <summary>
        /// Replaces all five callbacks in one call; a later call drops the whole earlier set,
        /// including any delegates passed as null.
        /// </summary>
        public void register_init(Action _on_init_success, Action _on_init_fail, Action _on_permission_success,
            Action _on_permission_fail, Action _on_permission_reject)
        {
            on_init_success_ = _on_init_success;
            on_init_fail_ = _on_init_fail;
            on_permission_success_ = _on_permission_success;
            on_permission_fail_ = _on_permission_fail;
            on_permission_reject_ = _on_permission_reject;
        }

        public void OnInitSuccess(string _message)
        {
            Debug.Log("[EmaSdkInitEntiy](OnInitSuccess) " + _message);
            on_init_success_();
        }

        public void OnInitFail(string _message)
        {
            Debug.Log("[EmaSdkInitEntiy](OnInitFail) " + _message);
            on_init_fail_();
        }

        public void OnPermissionSuccess(string _message)
        {
            Debug.Log("[EmaSdkInitEntiy](OnPermissionSuccess) " + _message);
            on_permission_success_();
        }

        public void OnPermissionFail(string _message)
        {
            Debug.Log("[EmaSdkInitEntiy](OnPermissionFail) " + _message);
            on_permission_fail_();
        }

        public void OnPermissionReject(string _message)
        {
            Debug.Log("[EmaSdkInitEntiy](OnPermissionReject) " + _message);
            on_permission_reject_();
        }
    }
}
