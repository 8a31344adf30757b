/*
 * Builds the scene's objects in code, wires InitSceneLoader to them, and then acts as the
 * console's view. screen renders the state as text, and click presses a button by its label. Every
 * button made by add_button goes into buttons_ paired with its label Text, and screen and click
 * both search that list. A button counts as visible when it and its owner, the permission logo or
 * the message box, are both active.
 */
using System.Collections.Generic;
using System.Text;
using SGameFirstPass;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The objects that the game's first scene holds, built in code, with every public field
    /// that the classes use wired as the scene wires it.
    /// </summary>
    public class Scene
    {
        public InitSceneLoader loader_;
        public PatchUI patch_ui_;
        public MessageBoxUI message_box_ui_;
        public TexturesUI textures_ui_;
        public GameObject permission_logo_;

        /// <summary>
        /// Order matters: build_message_box reads entries 0 to 2 as its three labels, and click
        /// takes the first visible match when two buttons share a label.
        /// </summary>
        private readonly List<KeyValuePair<Button, Text>> buttons_ = new List<KeyValuePair<Button, Text>>();

        public static Scene build(bool _is_patch_on)
        {
            var scene = new Scene();
            // The message box comes first because build_patch_ui reads message_box_ui_ and
            // build_message_box takes the first three entries of buttons_.
            scene.message_box_ui_ = scene.build_message_box();
            scene.patch_ui_ = scene.build_patch_ui();
            scene.textures_ui_ = scene.build_textures_ui();

            // The permission logo is itself a button labelled 'Permission', so typing that label
            // clicks it while it is shown.
            Button permission_button = scene.add_button("PermissionLogo", "Permission");
            scene.permission_logo_ = permission_button.gameObject;
            // It starts hidden, so screen first reports the logo as hidden.
            scene.permission_logo_.SetActive(false);

            var loader = add<InitSceneLoader>("InitSceneLoader");
            loader.is_patch_on_ = _is_patch_on;
            loader.patch_ui_ = scene.patch_ui_;
            loader.message_box_ui_ = scene.message_box_ui_;
            loader.textures_ui = scene.textures_ui_;
            loader.permission_logo = scene.permission_logo_;
            // A click on the logo goes straight to the loader's permission request.
            permission_button.onClick.AddListener(loader.OnRequstePermission);
            scene.loader_ = loader;
            return scene;
        }

        /// <summary>
        /// What a player sees: the tips line and progress, the dialog with its visible buttons,
        /// and whether the permission logo shows.
        /// </summary>
        public string screen()
        {
            var text = new StringBuilder("== screen ==\n");
            // activeSelf reads only the object's own flag.
            if (patch_ui_.gameObject.activeSelf)
            {
                text.AppendFormat("tips: {0}\nprogress: {1}\n", patch_ui_.textTips.text, patch_ui_.textProcess.text);
            }
            if (message_box_ui_.gameObject.activeSelf)
            {
                text.AppendFormat("dialog: {0}", message_box_ui_.message.text);
                foreach (KeyValuePair<Button, Text> button in buttons_)
                {
                    // The logo is skipped here because its own line is printed below whether or
                    // not the dialog is showing.
                    if (button.Key.gameObject != permission_logo_ && is_visible(button.Key))
                    {
                        text.AppendFormat(" [{0}]", button.Value.text);
                    }
                }
                text.Append('\n');
            }
            text.AppendFormat("permission logo: {0}", permission_logo_.activeSelf ? "shown [Permission]" : "hidden");
            return text.ToString();
        }

        /// <summary>
        /// Clicks the visible button with this label; false when there is none.
        /// </summary>
        public bool click(string _label)
        {
            foreach (KeyValuePair<Button, Text> button in buttons_)
            {
                // The match is exact. Buttons start with empty labels and Program trims input, so
                // an empty typed line clicks a visible button whose label is still empty.
                if (button.Value.text == _label && is_visible(button.Key))
                {
                    button.Key.onClick.Invoke();
                    return true;
                }
            }
            return false;
        }

        private bool is_visible(Button _button)
        {
            // Every button other than the logo is treated as belonging to the message box.
            GameObject owner = _button.gameObject == permission_logo_ ? permission_logo_ : message_box_ui_.gameObject;
            return owner.activeSelf && _button.gameObject.activeSelf;
        }

        private static T add<T>(string _name) where T : Component, new()
        {
            // Each component gets its own new GameObject; build_patch_ui and build_textures_ui add
            // a second component to such an object explicitly.
            return new GameObject(_name).AddComponent<T>();
        }

        private Button add_button(string _name, string _label)
        {
            var button = add<Button>(_name);
            // The label lives on its own object, named after the button with 'Text' appended.
            var label = add<Text>(_name + "Text");
            label.text = _label;
            buttons_.Add(new KeyValuePair<Button, Text>(button, label));
            return button;
        }

        private MessageBoxUI build_message_box()
        {
            var box = add<MessageBoxUI>("MessageBoxUI");
            box.message = add<Text>("Message");
            box.SingleButton = add_button("SingleButton", string.Empty);
            box.OkButton = add_button("OkButton", string.Empty);
            box.CancelButton = add_button("CancelButton", string.Empty);
            // Indexes 0 to 2 are the three buttons just added, in order, because no button exists
            // before this method runs.
            box.buttonText = buttons_[0].Value;
            box.OkButtonText = buttons_[1].Value;
            box.CancelButtonText = buttons_[2].Value;
            box.SingleButton.onClick.AddListener(box.OnClick);
            box.OkButton.onClick.AddListener(box.OnOkClick);
            box.CancelButton.onClick.AddListener(box.OnCancelClick);
            // It starts inactive, so screen prints no dialog line until the box is activated.
            box.gameObject.SetActive(false);
            return box;
        }

        private PatchUI build_patch_ui()
        {
            var patch_ui = add<PatchUI>("PatchUI");
            patch_ui.MessageBoxUIInstacne = message_box_ui_;
            patch_ui.textTips = add<Text>("TextTips");
            patch_ui.textProcess = add<Text>("TextProcess");
            patch_ui.camEffect = add<Camera>("CamEffect");
            patch_ui.meshProgressEffect = add<MeshRenderer>("MeshProgressEffect");
            patch_ui.meshProgess = add<MeshRenderer>("MeshProgress");
            patch_ui.psProgressEffect = add<ParticleSystem>("PsProgressEffect");
            patch_ui.psProgressEffect.gameObject.AddComponent<Renderer>();
            patch_ui.psProgressEffect2 = add<ParticleSystem>("PsProgressEffect2");
            patch_ui.psProgressEffect2.gameObject.AddComponent<Renderer>();
            patch_ui.downloadBackground = new GameObject("DownloadBackground");
            patch_ui.downloadFx = new GameObject("DownloadFx");
            patch_ui.downloadStartPos = new GameObject("DownloadStartPos");
            // Start and end are 600 units apart on one row at y = -320.
            patch_ui.downloadStartPos.transform.localPosition = new Vector3(-300, -320, 0);
            patch_ui.downloadEndPos = new GameObject("DownloadEndPos");
            patch_ui.downloadEndPos.transform.localPosition = new Vector3(300, -320, 0);
            return patch_ui;
        }

        private TexturesUI build_textures_ui()
        {
            var textures_ui = add<TexturesUI>("TexturesUI");
            textures_ui.PatchTexture = add<RawImage>("PatchTexture");
            var clip = textures_ui.PatchTexture.gameObject.AddComponent<UIAspectRatioClip>();
            clip.image = textures_ui.PatchTexture;
            clip.rawImageWidth = 1024;
            clip.rawImageHeight = 1024;
            for (int i = 0; i < 4; i++)
            {
                // Adds four images, WwwTexture0 to WwwTexture3.
                textures_ui.WwwTextures.Add(add<RawImage>("WwwTexture" + i));
            }
            return textures_ui;
        }
    }
}
