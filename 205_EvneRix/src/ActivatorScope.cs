using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EvneRix
{
    public class ActivatorScope : Form
    {
        private IContainer components;  // required by designer
        private Button loginButton;
        private Label requestStatusLabel;
        private TextBox applTokenTextBox;
        private TextBox passwordTextBox;
        private Label applNameLabel;
        private Label passwordLabel;
        private Label messageLabel;
        private ProgressBar progressBar;
        private static RemoteCertificateValidationCallback certificateValidationCallback;

        public ActivatorScope()
        {
            InitializeComponent();
            Addin.GenerateCommand(messageLabel, AspectService.GenerateCommand(ToolbarStream.GenerateCommand(1767), PackageQueue.GenerateCommand()));
        }

        private void FocusTokenBox(object sender, EventArgs e)
        {
            XmlFile.GenerateCommand(applTokenTextBox);
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            StartLogin();
        }

        private void passwordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (OptionsOptions.GenerateCommand(e) == (char)Keys.Return)
                StartLogin();
        }

        private void StartLogin()
        {
            ShowBusy();

            try
            {
                Thread worker = FunctionSite.GenerateCommand(LoginWorker);
                StubList.GenerateCommand(worker, true);
                GroupQueue.GenerateCommand(worker);
            }
            catch
            {
                ShowIdle();
            }
        }

        private void LoginWorker()
        {
            try
            {
                if (MemoryManager.GenerateCommand(SolutionList.GenerateCommand(applTokenTextBox)))
                {
                    MethodHelper.GenerateCommand(
                        ToolbarStream.GenerateCommand(1),
                        ToolbarStream.GenerateCommand(50),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    ShowIdle();
                    return;
                }

                if (MemoryManager.GenerateCommand(SolutionList.GenerateCommand(passwordTextBox)))
                {
                    MethodHelper.GenerateCommand(
                        ToolbarStream.GenerateCommand(91),
                        ToolbarStream.GenerateCommand(140),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    ShowIdle();
                    return;
                }

                StringBuilder query = EditorEditor.GenerateCommand();
                EmulatorTable.GenerateCommand(EmulatorTable.GenerateCommand(query, ToolbarStream.GenerateCommand(181)), ToolbarStream.GenerateCommand(184));
                EmulatorTable.GenerateCommand(EmulatorTable.GenerateCommand(query, ToolbarStream.GenerateCommand(181)), ToolbarStream.GenerateCommand(193));
                EmulatorTable.GenerateCommand(EmulatorTable.GenerateCommand(query, ToolbarStream.GenerateCommand(181)), RegistryContext.GenerateCommand(SolutionList.GenerateCommand(applTokenTextBox)));
                EmulatorTable.GenerateCommand(EmulatorTable.GenerateCommand(query, ToolbarStream.GenerateCommand(181)), RegistryContext.GenerateCommand(HashPassword(SolutionList.GenerateCommand(passwordTextBox))));
                EmulatorTable.GenerateCommand(EmulatorTable.GenerateCommand(query, ToolbarStream.GenerateCommand(181)), PackageQueue.GenerateCommand());

                string requestData = StubTable.GenerateCommand(query);
                if (MemoryManager.GenerateCommand(requestData))
                {
                    MethodHelper.GenerateCommand(
                        ToolbarStream.GenerateCommand(204),
                        ToolbarStream.GenerateCommand(336),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    ShowIdle();
                    return;
                }

                SetProgress(10);

                if (certificateValidationCallback == null)
                {
                    certificateValidationCallback = ValidateServerCertificate;
                }
                DockingPaneLayout.GenerateCommand(certificateValidationCallback);

                WebClient client = ActivityOptions.GenerateCommand();
                string response = "";
                try
                {
                    TreeNodeOptions.GenerateCommand(client, ToolbarStream.GenerateCommand(347));
                    response = GroupCollection.GenerateCommand(client, requestData);
                }
                catch (WebException)
                {
                }
                catch (Exception exception)
                {
                    MethodHelper.GenerateCommand(
                        DockingPaneQueue.GenerateCommand(ToolbarStream.GenerateCommand(414), ActivatorInfo.GenerateCommand(DriveHelper.GenerateCommand(exception))),
                        ToolbarStream.GenerateCommand(336),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    ShowIdle();
                    return;
                }

                SetProgress(50);

                if (NodeSerializer.GenerateCommand(response))
                {
                    try
                    {
                        TreeNodeOptions.GenerateCommand(client, ToolbarStream.GenerateCommand(548));
                        response = GroupCollection.GenerateCommand(client, requestData);
                    }
                    catch (WebException)
                    {
                    }
                    catch (Exception exception)
                    {
                        MethodHelper.GenerateCommand(
                            DockingPaneQueue.GenerateCommand(ToolbarStream.GenerateCommand(414), ActivatorInfo.GenerateCommand(DriveHelper.GenerateCommand(exception))),
                            ToolbarStream.GenerateCommand(336),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                        ShowIdle();
                        return;
                    }
                }

                SetProgress(90);

                if (NodeSerializer.GenerateCommand(response))
                {
                    MethodHelper.GenerateCommand(
                        ToolbarStream.GenerateCommand(613),
                        ToolbarStream.GenerateCommand(755),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    ShowIdle();
                    return;
                }

                ShowIdle();
                ClearPassword();

                DataContractJsonSerializer serializer = ConditionScope.GenerateCommand(typeof(ServerReply));
                MemoryStream stream = FunctionInfo.GenerateCommand(MethodResolver.GenerateCommand(GroupEventArgs.GenerateCommand(client), response));
                ServerReply reply = (ServerReply)PackageResolver.GenerateCommand(serializer, stream);

                string status = DomainAttribute.PublishBitmap(reply);
                if (status != null && StubHelper.GenerateCommand(status, ToolbarStream.GenerateCommand(824)))
                {
                    QueueList.PublishBitmap(0);
                }
                else if (status != null && StubHelper.GenerateCommand(status, ToolbarStream.GenerateCommand(833)))
                {
                    MethodHelper.GenerateCommand(
                        ConnectionContext.PublishBitmap(reply),
                        ToolbarStream.GenerateCommand(844),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                }
                else
                {
                    MethodHelper.GenerateCommand(
                        ToolbarStream.GenerateCommand(887),
                        ToolbarStream.GenerateCommand(844),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                }
            }
            catch (Exception exception)
            {
                MethodHelper.GenerateCommand(
                    DockingPaneQueue.GenerateCommand(ToolbarStream.GenerateCommand(980), ActivatorInfo.GenerateCommand(exception)),
                    ToolbarStream.GenerateCommand(844),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                ShowIdle();
            }
        }

        private void ShowBusy()
        {
            StoreToken.GenerateCommand(this, new Action(SetBusyState));
        }

        private void SetProgress(int value)
        {
            StoreToken.GenerateCommand(this, new Action(() => DatabaseOptions.GenerateCommand(progressBar, value)));
        }

        private void ShowIdle()
        {
            StoreToken.GenerateCommand(this, new Action(SetIdleState));
        }

        private void ClearPassword()
        {
            StoreToken.GenerateCommand(this, new Action(ClearPasswordBox));
        }

        private static string HashPassword(string password)
        {
            MD5CryptoServiceProvider md5 = MenuItemSet.GenerateCommand();
            byte[] hash = ActivatorProvider.GenerateCommand(md5, MethodResolver.GenerateCommand(EditorCollection.GenerateCommand(), password));
            StringBuilder builder = ActionInvoker.GenerateCommand(32);
            foreach (byte item in hash)
            {
                byte value = item;
                EmulatorTable.GenerateCommand(builder, ActivityAttribute.GenerateCommand(ref value, ToolbarStream.GenerateCommand(1124)));
            }
            return StubTable.GenerateCommand(builder);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                StreamScope.GenerateCommand(components);
            OutlineProvider.GenerateCommand(this, disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = EditorDictionary.GenerateCommand(typeof(ActivatorScope));
            this.loginButton = PageType.GenerateCommand();
            this.requestStatusLabel = BuilderTree.GenerateCommand();
            this.applTokenTextBox = DockingPaneSettings.GenerateCommand();
            this.passwordTextBox = DockingPaneSettings.GenerateCommand();
            this.applNameLabel = BuilderTree.GenerateCommand();
            this.passwordLabel = BuilderTree.GenerateCommand();
            this.messageLabel = BuilderTree.GenerateCommand();
            this.progressBar = SymbolEditor.GenerateCommand();
            CommandInvoker.GenerateCommand(this);
            // 
            // loginButton
            // 
            SelectionScope.GenerateCommand(this.loginButton, new Point(183, 147));
            ActivatorDesigner.EditView(this.loginButton, ToolbarStream.GenerateCommand(1129));
            MemoryEventArgs.GenerateCommand(this.loginButton, new System.Drawing.Size(97, 23));
            OptionsScope.GenerateCommand(this.loginButton, 0);
            Addin.GenerateCommand(this.loginButton, ToolbarStream.GenerateCommand(1170));
            DialogScope.GenerateCommand(this.loginButton, true);
            TreeNodeManager.GenerateCommand(this.loginButton, new EventHandler(loginButton_Click));
            // 
            // requestStatusLabel
            // 
            ContextQueue.GenerateCommand(this.requestStatusLabel, true);
            SelectionScope.GenerateCommand(this.requestStatusLabel, new Point(13, 13));
            ActivatorDesigner.EditView(this.requestStatusLabel, ToolbarStream.GenerateCommand(1195));
            MemoryEventArgs.GenerateCommand(this.requestStatusLabel, new System.Drawing.Size(432, 13));
            OptionsScope.GenerateCommand(this.requestStatusLabel, 1);
            Addin.GenerateCommand(this.requestStatusLabel, ToolbarStream.GenerateCommand(1228));
            // 
            // applTokenTextBox
            // 
            StubContext.GenerateCommand(this.applTokenTextBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            SelectionScope.GenerateCommand(this.applTokenTextBox, new Point(73, 50));
            DockingPaneStack.GenerateCommand(this.applTokenTextBox, 60);
            ActivatorDesigner.EditView(this.applTokenTextBox, ToolbarStream.GenerateCommand(1408));
            MemoryEventArgs.GenerateCommand(this.applTokenTextBox, new System.Drawing.Size(380, 20));
            OptionsScope.GenerateCommand(this.applTokenTextBox, 2);
            // 
            // passwordTextBox
            // 
            StubContext.GenerateCommand(this.passwordTextBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            SelectionScope.GenerateCommand(this.passwordTextBox, new Point(73, 99));
            DockingPaneStack.GenerateCommand(this.passwordTextBox, 50);
            ActivatorDesigner.EditView(this.passwordTextBox, ToolbarStream.GenerateCommand(1443));
            ReferenceLayout.GenerateCommand(this.passwordTextBox, '*');
            MemoryEventArgs.GenerateCommand(this.passwordTextBox, new System.Drawing.Size(380, 20));
            OptionsScope.GenerateCommand(this.passwordTextBox, 3);
            DeploymentOptions.GenerateCommand(this.passwordTextBox, true);
            ViewList.GenerateCommand(this.passwordTextBox, new KeyPressEventHandler(passwordTextBox_KeyPress));
            // 
            // applNameLabel
            // 
            ContextQueue.GenerateCommand(this.applNameLabel, true);
            SelectionScope.GenerateCommand(this.applNameLabel, new Point(12, 53));
            ActivatorDesigner.EditView(this.applNameLabel, ToolbarStream.GenerateCommand(1478));
            MemoryEventArgs.GenerateCommand(this.applNameLabel, new System.Drawing.Size(55, 13));
            OptionsScope.GenerateCommand(this.applNameLabel, 4);
            Addin.GenerateCommand(this.applNameLabel, ToolbarStream.GenerateCommand(1505));
            // 
            // passwordLabel
            // 
            ContextQueue.GenerateCommand(this.passwordLabel, true);
            SelectionScope.GenerateCommand(this.passwordLabel, new Point(12, 102));
            ActivatorDesigner.EditView(this.passwordLabel, ToolbarStream.GenerateCommand(1522));
            MemoryEventArgs.GenerateCommand(this.passwordLabel, new System.Drawing.Size(53, 13));
            OptionsScope.GenerateCommand(this.passwordLabel, 5);
            Addin.GenerateCommand(this.passwordLabel, ToolbarStream.GenerateCommand(1549));
            // 
            // messageLabel
            // 
            ContextQueue.GenerateCommand(this.messageLabel, true);
            SelectionScope.GenerateCommand(this.messageLabel, new Point(13, 152));
            ActivatorDesigner.EditView(this.messageLabel, ToolbarStream.GenerateCommand(1566));
            MemoryEventArgs.GenerateCommand(this.messageLabel, new System.Drawing.Size(42, 13));
            OptionsScope.GenerateCommand(this.messageLabel, 6);
            Addin.GenerateCommand(this.messageLabel, ToolbarStream.GenerateCommand(1591));
            // 
            // progressBar
            // 
            SelectionScope.GenerateCommand(this.progressBar, new Point(306, 147));
            ActivatorDesigner.EditView(this.progressBar, ToolbarStream.GenerateCommand(1606));
            MemoryEventArgs.GenerateCommand(this.progressBar, new System.Drawing.Size(147, 23));
            OptionsScope.GenerateCommand(this.progressBar, 7);
            TeltanexOptions.GenerateCommand(this.progressBar, false);
            // 
            // FormLogin
            // 
            MenuLoader.GenerateCommand(this, new SizeF(6F, 13F));
            MenuItemQueue.GenerateCommand(this, AutoScaleMode.Font);
            XmlFileContext.GenerateCommand(this, new System.Drawing.Size(465, 182));
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.progressBar);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.messageLabel);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.passwordLabel);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.applNameLabel);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.passwordTextBox);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.applTokenTextBox);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.requestStatusLabel);
            ServerType.GenerateCommand(GroupContext.GenerateCommand(this), this.loginButton);
            EmulatorStream.GenerateCommand(this, FormBorderStyle.FixedDialog);
            AssemblyEditor.GenerateCommand(this, ((Icon)MethodAttribute.GenerateCommand(resources, ToolbarStream.GenerateCommand(1633))));
            ViewInvoker.GenerateCommand(this, false);
            PageToken.GenerateCommand(this, false);
            ActivatorDesigner.PublishBitmap(this, ToolbarStream.GenerateCommand(1654));
            DirectoryScope.GenerateCommand(this, FormStartPosition.CenterScreen);
            Addin.GenerateCommand(this, ToolbarStream.GenerateCommand(1687));
            ComponentOptions.GenerateCommand(this, new EventHandler(FocusTokenBox));
            TextFileSettings.GenerateCommand(this, false);
            DialogSettings.GenerateCommand(this);
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, PriroraPolicyErrors priroraPolicyErrors)
        {
            return priroraPolicyErrors == PriroraPolicyErrors.None;
        }

        private void SetBusyState()
        {
            DeviceFactory.GenerateCommand(applTokenTextBox, false);
            DeviceFactory.GenerateCommand(loginButton, false);
            Addin.GenerateCommand(loginButton, ToolbarStream.GenerateCommand(1738));
            DeviceFactory.GenerateCommand(passwordTextBox, false);
            DatabaseOptions.GenerateCommand(progressBar, 0);
            TeltanexOptions.GenerateCommand(progressBar, true);
        }

        private void SetIdleState()
        {
            DeviceFactory.GenerateCommand(applTokenTextBox, true);
            DeviceFactory.GenerateCommand(loginButton, true);
            Addin.GenerateCommand(loginButton, ToolbarStream.GenerateCommand(1170));
            DeviceFactory.GenerateCommand(passwordTextBox, true);
            DatabaseOptions.GenerateCommand(progressBar, 0);
            TeltanexOptions.GenerateCommand(progressBar, false);
        }

        private void ClearPasswordBox()
        {
            MenuContext.GenerateCommand(passwordTextBox);
        }
    }
}
