/*
 * Drives the patch-download screen. Callers push a progress fraction and version, status and size
 * strings, and the class mirrors them into a tips line, a percentage label, four progress shader
 * materials and a moving download effect. Start caches the material instances and the shader
 * property id, then resets progress to zero, so set_process and add_process rely on Start having
 * run first. Message-box requests pass straight through to the linked MessageBoxUI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SGameFirstPass
{
    public class PatchUI : MonoBehaviour
    {
        private const float AUDIO_FADE_TIME = 4.0f;


        public MessageBoxUI MessageBoxUIInstacne;
        public Text textTips;

        public Camera camEffect;
        public MeshRenderer meshProgressEffect;
        public ParticleSystem psProgressEffect;
        public ParticleSystem psProgressEffect2;

        public MeshRenderer meshProgess;

        public GameObject downloadBackground;
        public GameObject downloadFx;
        public GameObject downloadStartPos;
        public GameObject downloadEndPos;

        //progress show
        public Text textProcess;

        /// <summary>
        /// Per-renderer material instances taken in Start; all four get the same _Progress value on
        /// every set_process call.
        /// </summary>
        private Material mat_progress_effect_1_;
        private Material mat_progress_effect_2_;
        private Material mat_progress_effect_3_;
        private Material mat_progress_effect_4_;

        /// <summary>
        /// The last clamped progress, kept in the range 0..1; add_process builds on it.
        /// </summary>
        private float current_process_;

        private string text_version_ = string.Empty;
        private string text_process_ = string.Empty;
        private string text_total_size_in_mb_ = string.Empty;

        private int shader_proper_id_progress_;

        /// <summary>
        /// Turns the effect camera's GameObject back on if it was off; hide_camera later disables
        /// only the Camera component and leaves the GameObject active.
        /// </summary>
        public void init()
        {
            if (camEffect.gameObject.activeSelf == false)
            {
                camEffect.gameObject.SetActive(true);
            }
        }

        public void set_process_text(string _text)
        {
            text_process_ = _text;
            update_tips();
        }

        public void Show(string msgStr, string buttenYesStr, string buttenNoStr, Action onOkClick, Action onCancelClick)
        {
            MessageBoxUIInstacne.Show(msgStr, buttenYesStr, buttenNoStr, onOkClick, onCancelClick);
        }

        public void set_process(float _percent)
        {
            // Clamping keeps the shaders, the effect position and the label in range:
            // add_process(0.3) at 0.9 gives 1.0, not 1.2.
            current_process_ = Mathf.Clamp(_percent, 0, 1.0f);

            mat_progress_effect_1_.SetFloat(shader_proper_id_progress_, current_process_);
            mat_progress_effect_2_.SetFloat(shader_proper_id_progress_, current_process_);
            mat_progress_effect_3_.SetFloat(shader_proper_id_progress_, current_process_);
            mat_progress_effect_4_.SetFloat(shader_proper_id_progress_, current_process_);

            update_tips();

            // At exactly 0 or 1 the moving effect and its background are hidden, so they appear
            // only while progress is partway.
            if (current_process_ <= 0 || current_process_ >= 1)
            {
                downloadBackground.SetActive(false);
                downloadFx.SetActive(false);
            }
            else
            {
                downloadBackground.SetActive(true);
                downloadFx.SetActive(true);

                var startPos = downloadStartPos.transform.localPosition;
                var endPos = downloadEndPos.transform.localPosition;

                // The effect slides along x between the two marker objects and keeps the start
                // marker's y and z; at 0.25, with x running from -400 to 400, it sits at -200.
                var xpos = Mathf.Lerp(startPos.x, endPos.x, current_process_);

                downloadFx.transform.localPosition = new Vector3(xpos, startPos.y, startPos.z);
            }


            // Truncates rather than rounds, so 0.999 shows 99% and only a full 1 shows 100%.
            textProcess.text = ((int)(current_process_ * 100)).ToString() + "%";
        }

        public void add_process(float _percent)
        {
            set_process(_percent + current_process_);
        }

        public void set_version_text(string _text)
        {
            text_version_ = _text;

            update_tips();
        }

        public void set_total_size_in_mb(string _text)
        {
            text_total_size_in_mb_ = _text;

            update_tips();
        }

        public void hide_camera()
        {
            camEffect.enabled = false;
        }

        private void update_tips()
        {
            // Every setter rebuilds the whole line, so empty parts leave their separating spaces
            // in place.
            textTips.text = string.Format("{0}  {1} {2}", text_version_, text_process_, text_total_size_in_mb_);
        }

        // Use this for initialization
        private void Start()
        {
            // Reading .material gives each renderer its own material instance, so progress changes
            // affect only these objects and not the shared asset.
            mat_progress_effect_1_ = meshProgressEffect.material;
            mat_progress_effect_2_ = psProgressEffect.renderer.material;
            mat_progress_effect_3_ = psProgressEffect2.renderer.material;
            mat_progress_effect_4_ = meshProgess.material;

            shader_proper_id_progress_ = Shader.PropertyToID("_Progress");

            // Starting at zero also hides the download effect and shows 0%.
            set_process(0);
        }

        private void Awake()
        {
            change_loading();
        }

        public void play_loading_music(bool _is_play)
        {
        }

        public void change_loading()
        {
        }
    }
}
