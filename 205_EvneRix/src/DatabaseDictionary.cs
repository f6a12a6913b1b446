using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;

namespace EvneRix
{
	public class DatabaseDictionary : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.ProgressBar progressBar;

		public DatabaseDictionary()
		{
			InitializeComponent();
			ReferenceTable.EditOutline(infoLabel, ClientEventArgs.EditOutline(AssemblyFactory.EditOutline(1767), ToolboxSerializer.EditOutline()));
		}

		private void FormOpened(object sender, System.EventArgs e)
		{
			PageInvoker.EditOutline(userNameTextBox);
		}

		private void LoginButton_Click(object sender, System.EventArgs e)
		{
			StartLogin();
		}

		private void PasswordTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (StoreScope.EditOutline(e) == '\r')
			{
			StartLogin();
			}
		}

		private void StartLogin()
		{
			EnterBusyState();
			try
			{
			System.Threading.Thread loginThread = AssemblySerializer.EditOutline(new System.Threading.ThreadStart(RunLogin));
			ProjectManager.EditOutline(loginThread, true);
			DriveProvider.EditOutline(loginThread);
			}
			catch
			{
			LeaveBusyState();
			}
		}

		private void RunLogin()
		{
			try
			{
			if (ServerManager.EditOutline(NodeSettings.EditOutline(userNameTextBox)))
			{
				PackageQueue.EditOutline(AssemblyFactory.EditOutline(1), AssemblyFactory.EditOutline(50), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				LeaveBusyState();
				return;
			}
			if (ServerManager.EditOutline(NodeSettings.EditOutline(passwordTextBox)))
			{
				PackageQueue.EditOutline(AssemblyFactory.EditOutline(91), AssemblyFactory.EditOutline(140), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				LeaveBusyState();
				return;
			}
			System.Text.StringBuilder query = TreeNodeOptions.EditOutline();
			DeviceLoader.EditOutline(DeviceLoader.EditOutline(query, AssemblyFactory.EditOutline(181)), AssemblyFactory.EditOutline(184));
			DeviceLoader.EditOutline(DeviceLoader.EditOutline(query, AssemblyFactory.EditOutline(181)), AssemblyFactory.EditOutline(193));
			DeviceLoader.EditOutline(DeviceLoader.EditOutline(query, AssemblyFactory.EditOutline(181)), CommandInvoker.EditOutline(NodeSettings.EditOutline(userNameTextBox)));
			DeviceLoader.EditOutline(DeviceLoader.EditOutline(query, AssemblyFactory.EditOutline(181)), CommandInvoker.EditOutline(HashPassword(NodeSettings.EditOutline(passwordTextBox))));
			DeviceLoader.EditOutline(DeviceLoader.EditOutline(query, AssemblyFactory.EditOutline(181)), ToolboxSerializer.EditOutline());
			string queryString = TeltanexEditor.EditOutline(query);
			if (ServerManager.EditOutline(queryString))
			{
				PackageQueue.EditOutline(AssemblyFactory.EditOutline(204), AssemblyFactory.EditOutline(336), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				LeaveBusyState();
				return;
			}
			SetProgress(10);
			System.Net.WebClient client = StoreAttribute.EditOutline();
			string response = "";
			try
			{
				AddinTree.EditOutline(client, AssemblyFactory.EditOutline(347));
			    response = AssemblyType.EditOutline(client, queryString);
			}
			catch (System.Net.WebException)
			{
			}
			catch (System.Exception ex)
			{
				PackageQueue.EditOutline(LineOptions.EditOutline(AssemblyFactory.EditOutline(414), MenuItemManager.EditOutline(ConditionStack.EditOutline(ex))), AssemblyFactory.EditOutline(336), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				LeaveBusyState();
				return;
			}
			SetProgress(50);
			if (OptionsProvider.EditOutline(response))
			{
			try
			{
				AddinTree.EditOutline(client, AssemblyFactory.EditOutline(548));
			    response = AssemblyType.EditOutline(client, queryString);
			}
			catch (System.Net.WebException)
			{
			}
			catch (System.Exception retryEx)
			{
				PackageQueue.EditOutline(LineOptions.EditOutline(AssemblyFactory.EditOutline(414), MenuItemManager.EditOutline(ConditionStack.EditOutline(retryEx))), AssemblyFactory.EditOutline(336), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				LeaveBusyState();
				return;
			}
			}
			SetProgress(90);
			if (OptionsProvider.EditOutline(response))
			{
				PackageQueue.EditOutline(AssemblyFactory.EditOutline(613), AssemblyFactory.EditOutline(755), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				LeaveBusyState();
				return;
			}
			LeaveBusyState();
			FinishPasswordInput();
			DataContractJsonSerializer serializer = DomainManager.EditOutline(ClientInfo.EditOutline(typeof(ServerReply).TypeHandle));
			MemoryStream stream = XmlFileTable.EditOutline(EmulatorProvider.EditOutline(NodeSite.EditOutline(client), response));
			ServerReply reply = (ServerReply)PluginConverter.EditOutline(serializer, stream);
			string status = ReferenceHelper.ResolveDevice(reply);
			if (status != null && PluginTree.EditOutline(status, AssemblyFactory.EditOutline(824)))
			{
				Program.ExitWith(0);
			}
			else if (status != null && PluginTree.EditOutline(status, AssemblyFactory.EditOutline(833)))
			{
				PackageQueue.EditOutline(DeploymentAttribute.ResolveDevice(reply), AssemblyFactory.EditOutline(844), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
			else
			{
				PackageQueue.EditOutline(AssemblyFactory.EditOutline(887), AssemblyFactory.EditOutline(844), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
			}
			catch (System.Exception error)
			{
			PackageQueue.EditOutline(LineOptions.EditOutline(AssemblyFactory.EditOutline(980), MenuItemManager.EditOutline(error)), AssemblyFactory.EditOutline(844), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			LeaveBusyState();
			}
		}

		private void EnterBusyState()
		{
			Database.EditOutline(this, new System.Action(ApplyBusyState));
		}

		private void SetProgress(int value)
		{
			Database.EditOutline(this, new System.Action(() => ComponentDictionary.EditOutline(progressBar, value)));
		}

		private void LeaveBusyState()
		{
			Database.EditOutline(this, new System.Action(ApplyIdleState));
		}

		private void FinishPasswordInput()
		{
			Database.EditOutline(this, new System.Action(ApplyPasswordInputFinish));
		}

		private static string HashPassword(string password)
		{
			MD5CryptoServiceProvider md5 = DriveLayout.EditOutline();
			byte[] hash = SymbolLoader.EditOutline(md5, EmulatorProvider.EditOutline(StubProvider.EditOutline(), password));
			StringBuilder hex = MenuItemEventArgs.EditOutline(32);
			foreach (byte value in hash)
			{
				byte current = value;
				DeviceLoader.EditOutline(hex, EditorHelper.EditOutline(ref current, AssemblyFactory.EditOutline(1124)));
			}
			return TeltanexEditor.EditOutline(hex);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
			ProjectCollection.EditOutline(components);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = XmlFileTree.EditOutline(ClientInfo.EditOutline(typeof(DatabaseDictionary).TypeHandle));
			loginButton = Vector.EditOutline();
			headerLabel = ComponentDesigner.EditOutline();
			userNameTextBox = ActionLayout.EditOutline();
			passwordTextBox = ActionLayout.EditOutline();
			userNameLabel = ComponentDesigner.EditOutline();
			passwordLabel = ComponentDesigner.EditOutline();
			infoLabel = ComponentDesigner.EditOutline();
			progressBar = StoreStream.EditOutline();
			OptionsQueue.EditOutline(this);
			ConditionEditor.EditOutline(loginButton, new Point(183, 147));
			ProcessConverter.ToggleMethod(loginButton, AssemblyFactory.EditOutline(1129));
			DeploymentContext.EditOutline(loginButton, new Size(97, 23));
			AssistantToken.EditOutline(loginButton, 0);
			ReferenceTable.EditOutline(loginButton, AssemblyFactory.EditOutline(1170));
			AssistantTable.EditOutline(loginButton, true);
			BookmarkScope.EditOutline(loginButton, new System.EventHandler(LoginButton_Click));
			FunctionResolver.EditOutline(headerLabel, true);
			ConditionEditor.EditOutline(headerLabel, new Point(13, 13));
			ProcessConverter.ToggleMethod(headerLabel, AssemblyFactory.EditOutline(1195));
			DeploymentContext.EditOutline(headerLabel, new Size(432, 13));
			AssistantToken.EditOutline(headerLabel, 1);
			ReferenceTable.EditOutline(headerLabel, AssemblyFactory.EditOutline(1228));
			StreamStream.EditOutline(userNameTextBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			ConditionEditor.EditOutline(userNameTextBox, new Point(73, 50));
			MemoryResolver.EditOutline(userNameTextBox, 60);
			ProcessConverter.ToggleMethod(userNameTextBox, AssemblyFactory.EditOutline(1408));
			DeploymentContext.EditOutline(userNameTextBox, new Size(380, 20));
			AssistantToken.EditOutline(userNameTextBox, 2);
			StreamStream.EditOutline(passwordTextBox, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			ConditionEditor.EditOutline(passwordTextBox, new Point(73, 99));
			MemoryResolver.EditOutline(passwordTextBox, 50);
			ProcessConverter.ToggleMethod(passwordTextBox, AssemblyFactory.EditOutline(1443));
			ComponentEventArgs.EditOutline(passwordTextBox, '*');
			DeploymentContext.EditOutline(passwordTextBox, new Size(380, 20));
			AssistantToken.EditOutline(passwordTextBox, 3);
			EvneRix.Menu.EditOutline(passwordTextBox, true);
			TreeNodeEventArgs.EditOutline(passwordTextBox, new KeyPressEventHandler(PasswordTextBox_KeyPress));
			FunctionResolver.EditOutline(userNameLabel, true);
			ConditionEditor.EditOutline(userNameLabel, new Point(12, 53));
			ProcessConverter.ToggleMethod(userNameLabel, AssemblyFactory.EditOutline(1478));
			DeploymentContext.EditOutline(userNameLabel, new Size(55, 13));
			AssistantToken.EditOutline(userNameLabel, 4);
			ReferenceTable.EditOutline(userNameLabel, AssemblyFactory.EditOutline(1505));
			FunctionResolver.EditOutline(passwordLabel, true);
			ConditionEditor.EditOutline(passwordLabel, new Point(12, 102));
			ProcessConverter.ToggleMethod(passwordLabel, AssemblyFactory.EditOutline(1522));
			DeploymentContext.EditOutline(passwordLabel, new Size(53, 13));
			AssistantToken.EditOutline(passwordLabel, 5);
			ReferenceTable.EditOutline(passwordLabel, AssemblyFactory.EditOutline(1549));
			FunctionResolver.EditOutline(infoLabel, true);
			ConditionEditor.EditOutline(infoLabel, new Point(13, 152));
			ProcessConverter.ToggleMethod(infoLabel, AssemblyFactory.EditOutline(1566));
			DeploymentContext.EditOutline(infoLabel, new Size(42, 13));
			AssistantToken.EditOutline(infoLabel, 6);
			ReferenceTable.EditOutline(infoLabel, AssemblyFactory.EditOutline(1591));
			ConditionEditor.EditOutline(progressBar, new Point(306, 147));
			ProcessConverter.ToggleMethod(progressBar, AssemblyFactory.EditOutline(1606));
			DeploymentContext.EditOutline(progressBar, new Size(147, 23));
			AssistantToken.EditOutline(progressBar, 7);
			MenuItemQueue.EditOutline(progressBar, false);
			SelectionConverter.EditOutline(this, new SizeF(6F, 13F));
			ConfigDictionary.EditOutline(this, AutoScaleMode.Font);
			RegistrySite.EditOutline(this, new Size(465, 182));
			AddinSite.EditOutline(StreamManager.EditOutline(this), progressBar);
			AddinSite.EditOutline(StreamManager.EditOutline(this), infoLabel);
			AddinSite.EditOutline(StreamManager.EditOutline(this), passwordLabel);
			AddinSite.EditOutline(StreamManager.EditOutline(this), userNameLabel);
			AddinSite.EditOutline(StreamManager.EditOutline(this), passwordTextBox);
			AddinSite.EditOutline(StreamManager.EditOutline(this), userNameTextBox);
			AddinSite.EditOutline(StreamManager.EditOutline(this), headerLabel);
			AddinSite.EditOutline(StreamManager.EditOutline(this), loginButton);
			DeploymentFactory.EditOutline(this, System.Windows.Forms.FormBorderStyle.FixedDialog);
			ResourceQueue.EditOutline(this, (System.Drawing.Icon)ReferenceAttribute.EditOutline(resources, AssemblyFactory.EditOutline(1633)));
			ImageLayout.EditOutline(this, false);
			ActionSet.EditOutline(this, false);
			ProcessConverter.ResolveDevice(this, AssemblyFactory.EditOutline(1654));
			GroupHelper.EditOutline(this, System.Windows.Forms.FormStartPosition.CenterScreen);
			ReferenceTable.EditOutline(this, AssemblyFactory.EditOutline(1687));
			SymbolConverter.EditOutline(this, new System.EventHandler(FormOpened));
			TeltanexTable.EditOutline(this, false);
			StubType.EditOutline(this);
		}

		private void ApplyBusyState()
		{
			ActivityList.EditOutline(userNameTextBox, false);
			ActivityList.EditOutline(loginButton, false);
			ReferenceTable.EditOutline(loginButton, AssemblyFactory.EditOutline(1738));
			ActivityList.EditOutline(passwordTextBox, false);
			ComponentDictionary.EditOutline(progressBar, 0);
			MenuItemQueue.EditOutline(progressBar, true);
		}

		private void ApplyIdleState()
		{
			ActivityList.EditOutline(userNameTextBox, true);
			ActivityList.EditOutline(loginButton, true);
			ReferenceTable.EditOutline(loginButton, AssemblyFactory.EditOutline(1170));
			ActivityList.EditOutline(passwordTextBox, true);
			ComponentDictionary.EditOutline(progressBar, 0);
			MenuItemQueue.EditOutline(progressBar, false);
		}

		private void ApplyPasswordInputFinish()
		{
			StubHelper.EditOutline(passwordTextBox);
		}
	}
}
