using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Sign-in window. Login runs on the thread started in StartLogin, so it changes controls only
    /// through the *OnUi helpers. Each helper hands an Action and this form to
    /// AssistantDictionary.ChangeLine.
    /// </summary>
    public class FileStack : Form
    {
        private IContainer components;
        private Button loginButton;
        private Label titleLabel;
        private TextBox userNameBox;
        private TextBox passwordBox;
        private Label userNameLabel;
        private Label passwordLabel;
        private Label versionLabel;
        private ProgressBar progressBar;

        public FileStack()
        {
            InitializeComponent();
            versionLabel.Text = ComponentToken.ChangeLine(DriveStack.ChangeLine(1767), ClientInfo.ChangeLine());
        }

        void FocusUserName(object sender, EventArgs e)
        {
            DriveToken.ChangeLine(userNameBox);
        }

        void LoginButton_Click(object sender, EventArgs e)
        {
            StartLogin();
        }

        void PasswordBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (ConfigEditor.ChangeLine(e) == '\r')
                StartLogin();
        }
        /// <summary>
        /// Inputs are disabled before the thread starts, so the button and Enter in the password
        /// box cannot start a second login while one runs. If starting the thread throws, they are
        /// re-enabled, or the form would stay locked.
        /// </summary>
        void StartLogin()
        {
            DisableInputsOnUi();

            try
            {
                Thread t = DeploymentFactory.ChangeLine(new ThreadStart(Login));
                TreeNodeOptions.ChangeLine(t, true);
                NodeEventArgs.ChangeLine(t);
            }
            catch
            {
                EnableInputsOnUi();
            }
        }

        /// <summary>
        /// StartLogin left the inputs disabled, so every exit path must call EnableInputsOnUi. That
        /// covers each early return, the success path and the outer catch.
        /// </summary>
        void Login()
        {
            try
            {
                // When this check holds for either box, a message is shown and nothing is sent.
                if (OptionsSettings.ChangeLine(BookmarkInvoker.ChangeLine(userNameBox)))
                {
                    SelectionFactory.ChangeLine(DriveStack.ChangeLine(1), DriveStack.ChangeLine(50), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    EnableInputsOnUi();
                    return;
                }

                if (OptionsSettings.ChangeLine(BookmarkInvoker.ChangeLine(passwordBox)))
                {
                    SelectionFactory.ChangeLine(DriveStack.ChangeLine(91), DriveStack.ChangeLine(140), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    EnableInputsOnUi();
                    return;
                }

                // The request is built from five parts, each preceded by the same
                // DriveStack.ChangeLine(181) text. The password goes in only through HashPassword,
                // never as typed.
                StringBuilder b = IconConverter.ChangeLine();
                ConnectionAttribute.ChangeLine(ConnectionAttribute.ChangeLine(b, DriveStack.ChangeLine(181)), DriveStack.ChangeLine(184));
                ConnectionAttribute.ChangeLine(ConnectionAttribute.ChangeLine(b, DriveStack.ChangeLine(181)), DriveStack.ChangeLine(193));
                ConnectionAttribute.ChangeLine(ConnectionAttribute.ChangeLine(b, DriveStack.ChangeLine(181)), ComponentSet.ChangeLine(BookmarkInvoker.ChangeLine(userNameBox)));
                ConnectionAttribute.ChangeLine(ConnectionAttribute.ChangeLine(b, DriveStack.ChangeLine(181)), ComponentSet.ChangeLine(HashPassword(BookmarkInvoker.ChangeLine(passwordBox))));
                ConnectionAttribute.ChangeLine(ConnectionAttribute.ChangeLine(b, DriveStack.ChangeLine(181)), ClientInfo.ChangeLine());

                var data = QueueSettings.ChangeLine(b);

                if (OptionsSettings.ChangeLine(data))
                {
                    SelectionFactory.ChangeLine(DriveStack.ChangeLine(204), DriveStack.ChangeLine(336), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EnableInputsOnUi();
                    return;
                }

                // Progress reads 10 before the first server, 50 before the fallback and 90 after
                // it. EnableInputs sets it back to 0.
                SetProgress(10);

                // A server certificate is accepted only when there are no PRIRORA policy errors.
                XmlFileConverter.ChangeLine((sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
                WebClient webClient = FunctionProvider.ChangeLine();
                var ret = "";

                // A WebException is swallowed so the fallback server below can still be tried. Any
                // other exception ends the login with a message.
                try
                {
                    TeltanexSite.ChangeLine(webClient, DriveStack.ChangeLine(347));
                    ret = MemorySite.ChangeLine(webClient, data);
                }
                catch (WebException) { }
                catch (Exception ex)
                {
                    SelectionFactory.ChangeLine(MenuItemSet.ChangeLine(DriveStack.ChangeLine(414), AddinEventArgs.ChangeLine(ProjectConverter.ChangeLine(ex))), DriveStack.ChangeLine(336), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EnableInputsOnUi();
                    return;
                }

                SetProgress(50);

                // The fallback address is tried only when PackageStack.ChangeLine rejects the
                // first reply. That includes the case where a WebException left ret at its initial
                // value.
                if (PackageStack.ChangeLine(ret))
                {
                    try
                    {
                        TeltanexSite.ChangeLine(webClient, DriveStack.ChangeLine(548));
                        ret = MemorySite.ChangeLine(webClient, data);
                    }
                    catch (WebException) { }
                    catch (Exception ex)
                    {
                        SelectionFactory.ChangeLine(MenuItemSet.ChangeLine(DriveStack.ChangeLine(414), AddinEventArgs.ChangeLine(ProjectConverter.ChangeLine(ex))), DriveStack.ChangeLine(336), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        EnableInputsOnUi();
                        return;
                    }
                }

                SetProgress(90);

                // Neither server gave a usable reply.
                if (PackageStack.ChangeLine(ret))
                {
                    SelectionFactory.ChangeLine(DriveStack.ChangeLine(613), DriveStack.ChangeLine(755), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EnableInputsOnUi();
                    return;
                }

                // Inputs are re-enabled and the password cleared before the reply is parsed, so
                // both happen whatever the reply says. A parse failure reaches the outer catch.
                EnableInputsOnUi();

                ClearPasswordOnUi();

                var jsonSerializer = StubTable.ChangeLine(DeviceType.ChangeLine(typeof(ServerReply).TypeHandle));
                var ms = WindowTree.ChangeLine(ClientConverter.ChangeLine(MethodAttribute.ChangeLine(webClient), ret));
                var sret = (ServerReply)StoreProvider.ChangeLine(jsonSerializer, ms);

                // There are three outcomes. One status value leads to
                // AspectManager.PublishPartition(0), a second shows the message from the reply,
                // and anything else shows a fixed warning.
                if (AssistantManager.PublishPartition(sret) == DriveStack.ChangeLine(824))
                {
                    AspectManager.PublishPartition(0);
                }
                else if (AssistantManager.PublishPartition(sret) == DriveStack.ChangeLine(833))
                {
                    SelectionFactory.ChangeLine(EditorConverter.PublishPartition(sret), DriveStack.ChangeLine(844), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    SelectionFactory.ChangeLine(DriveStack.ChangeLine(887), DriveStack.ChangeLine(844), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
            catch (Exception ex)
            {
                SelectionFactory.ChangeLine(MenuItemSet.ChangeLine(DriveStack.ChangeLine(980), AddinEventArgs.ChangeLine(ex)), DriveStack.ChangeLine(844), MessageBoxButtons.OK, MessageBoxIcon.Error);
                EnableInputsOnUi();
            }
        }

        void DisableInputsOnUi()
        {
            AssistantDictionary.ChangeLine(this, new Action(DisableInputs));
        }

        void SetProgress(int value)
        {
            AssistantDictionary.ChangeLine(this, new Action(delegate {
                NetworkAttribute.ChangeLine(this.progressBar, value);
            }));
        }

        void EnableInputsOnUi()
        {
            AssistantDictionary.ChangeLine(this, new Action(EnableInputs));
        }

        void ClearPasswordOnUi()
        {
            AssistantDictionary.ChangeLine(this, new Action(ClearPassword));
        }

        /// <summary>
        /// Each digest byte is formatted with DriveStack.ChangeLine(1124) and appended in order.
        /// The builder starts at capacity 32 and grows if the text runs longer.
        /// </summary>
        static string HashPassword(string password)
        {
            byte[] key = SymbolList.ChangeLine(ActivatorSet.ChangeLine(), ClientConverter.ChangeLine(NetworkQueue.ChangeLine(), password));

            StringBuilder result = Emulator.ChangeLine(32);

            foreach (byte c in key)
            {
                byte value = c;
                ConnectionAttribute.ChangeLine(result, StubFactory.ChangeLine(ref value, DriveStack.ChangeLine(1124)));
            }

            return QueueSettings.ChangeLine(result);
        }

        protected override void Dispose(bool disposing)
        {
            // components is null when the form created none, so it is disposed only when present.
            // Base disposal runs either way.
            if (disposing && (components != null))
            {
                ResourceSerializer.ChangeLine(components);
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = ActivityStream.ChangeLine(DeviceType.ChangeLine(typeof(FileStack).TypeHandle));
            loginButton = BookmarkAttribute.ChangeLine();
            titleLabel = ConfigInvoker.ChangeLine();
            userNameBox = AssemblyLayout.ChangeLine();
            passwordBox = AssemblyLayout.ChangeLine();
            userNameLabel = ConfigInvoker.ChangeLine();
            passwordLabel = ConfigInvoker.ChangeLine();
            versionLabel = ConfigInvoker.ChangeLine();
            progressBar = ActivityDesigner.ChangeLine();
            AssemblyTree.ChangeLine(this);
            ConfigType.ChangeLine(loginButton, new Point(183, 147));
            loginButton.Name = DriveStack.ChangeLine(1129);
            SymbolProvider.ChangeLine(loginButton, new Size(97, 23));
            ComponentDictionary.ChangeLine(loginButton, 0);
            loginButton.Text = DriveStack.ChangeLine(1170);
            AddinType.ChangeLine(loginButton, true);
            PaneProvider.ChangeLine(loginButton, new EventHandler(LoginButton_Click));
            ResourceContext.ChangeLine(titleLabel, true);
            ConfigType.ChangeLine(titleLabel, new Point(13, 13));
            titleLabel.Name = DriveStack.ChangeLine(1195);
            SymbolProvider.ChangeLine(titleLabel, new Size(432, 13));
            ComponentDictionary.ChangeLine(titleLabel, 1);
            titleLabel.Text = DriveStack.ChangeLine(1228);
            StoreSite.ChangeLine(userNameBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            ConfigType.ChangeLine(userNameBox, new Point(73, 50));
            EditorEditor.ChangeLine(userNameBox, 60);

            userNameBox.Name = DriveStack.ChangeLine(1408);
            SymbolProvider.ChangeLine(userNameBox, new Size(380, 20));
            ComponentDictionary.ChangeLine(userNameBox, 2);
            StoreSite.ChangeLine(passwordBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            ConfigType.ChangeLine(passwordBox, new Point(73, 99));
            EditorEditor.ChangeLine(passwordBox, 50);
            passwordBox.Name = DriveStack.ChangeLine(1443);
            DeploymentQueue.ChangeLine(passwordBox, '*');
            SymbolProvider.ChangeLine(passwordBox, new Size(380, 20));
            ComponentDictionary.ChangeLine(passwordBox, 3);
            SelectionAttribute.ChangeLine(passwordBox, true);
            ProcessTable.ChangeLine(passwordBox, new KeyPressEventHandler(PasswordBox_KeyPress));

            ResourceContext.ChangeLine(userNameLabel, true);
            ConfigType.ChangeLine(userNameLabel, new Point(12, 53));
            userNameLabel.Name = DriveStack.ChangeLine(1478);
            SymbolProvider.ChangeLine(userNameLabel, new Size(55, 13));
            ComponentDictionary.ChangeLine(userNameLabel, 4);
            userNameLabel.Text = DriveStack.ChangeLine(1505);

            ResourceContext.ChangeLine(passwordLabel, true);
            ConfigType.ChangeLine(passwordLabel, new Point(12, 102));
            passwordLabel.Name = DriveStack.ChangeLine(1522);
            SymbolProvider.ChangeLine(passwordLabel, new Size(53, 13));
            ComponentDictionary.ChangeLine(passwordLabel, 5);
            passwordLabel.Text = DriveStack.ChangeLine(1549);

            ResourceContext.ChangeLine(versionLabel, true);
            ConfigType.ChangeLine(versionLabel, new Point(13, 152));
            versionLabel.Name = DriveStack.ChangeLine(1566);
            SymbolProvider.ChangeLine(versionLabel, new Size(42, 13));
            ComponentDictionary.ChangeLine(versionLabel, 6);
            versionLabel.Text = DriveStack.ChangeLine(1591);
            ConfigType.ChangeLine(progressBar, new Point(306, 147));
            progressBar.Name = DriveStack.ChangeLine(1606);
            SymbolProvider.ChangeLine(progressBar, new Size(147, 23));
            ComponentDictionary.ChangeLine(progressBar, 7);
            ConfigDesigner.ChangeLine(progressBar, false);
            PathSet.ChangeLine(this, new SizeF(6F, 13F));
            ViewConverter.ChangeLine(this, AutoScaleMode.Font);
            SymbolLoader.ChangeLine(this, new Size(465, 182));

            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), progressBar);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), versionLabel);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), passwordLabel);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), userNameLabel);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), passwordBox);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), userNameBox);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), titleLabel);
            AspectEditor.ChangeLine(ActionInvoker.ChangeLine(this), loginButton);
            RegistryType.ChangeLine(this, FormBorderStyle.FixedDialog);
            ActivityOptions.ChangeLine(this, (Icon)ProcessType.ChangeLine(resources, DriveStack.ChangeLine(1633)));
            TeltanexOptions.ChangeLine(this, false);
            EmulatorOptions.ChangeLine(this, false);
            this.Name = DriveStack.ChangeLine(1654);
            OptionsSet.ChangeLine(this, FormStartPosition.CenterScreen);
            this.Text = DriveStack.ChangeLine(1687);
            Method.ChangeLine(this, new EventHandler(FocusUserName));
            FormHelper.ChangeLine(this, false);
            AspectStream.ChangeLine(this);

        }

        /// <summary>
        /// DisableInputs and EnableInputs must stay mirror images: the same three controls, the
        /// button text and the same progress bar setting, reversed.
        /// </summary>
        void DisableInputs()
        {
            ReferenceLayout.ChangeLine(userNameBox, false);
            ReferenceLayout.ChangeLine(loginButton, false);
            loginButton.Text = DriveStack.ChangeLine(1738);
            ReferenceLayout.ChangeLine(passwordBox, false);
            NetworkAttribute.ChangeLine(progressBar, 0);
            ConfigDesigner.ChangeLine(progressBar, true);
        }

        void EnableInputs()
        {
            ReferenceLayout.ChangeLine(userNameBox, true);
            ReferenceLayout.ChangeLine(loginButton, true);
            loginButton.Text = DriveStack.ChangeLine(1170);
            ReferenceLayout.ChangeLine(passwordBox, true);
            NetworkAttribute.ChangeLine(progressBar, 0);
            ConfigDesigner.ChangeLine(progressBar, false);
        }

        void ClearPassword()
        {
            PaneSettings.ChangeLine(passwordBox);
        }
    }
}
