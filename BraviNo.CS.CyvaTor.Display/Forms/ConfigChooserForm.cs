/*
 * Shows a dialog that pairs each service to host with the config files that declare an endpoint
 * for it. The user ticks the pairs to host and picks a group, a runtime and a run-as account; the
 * ticked pairs come back as new host artifacts. The argument constructor stores its inputs and
 * calls BindToUI, which fills the grid and keeps _displayedServices in step with the grid rows.
 * Clicking the edit column opens an XML editor for the row's config, generating one from a
 * template when the row has none. OK first validates the account, and FormClosing then turns every
 * checked row into a HostArtifact exposed through SelectedServices.
 */
namespace BraviNo.CS.CyvaTor.Display.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    using BraviNo.CS.CyvaTor.Display.Forms.EditDialogs;
    using BraviNo.CS.CyvaTor.Resources;
    using BraviNo.FS.CyvaTor.Common;
    using BraviNo.FS.CyvaTor.Config;
    using BraviNo.FS.CyvaTor.DataAccess;
    using BraviNo.FS.CyvaTor.DynamicHosting;
    using BraviNo.FS.CyvaTor.Entities;
    using BraviNo.FS.CyvaTor.Interfaces;

    /// <summary>
    ///  A form to choose a group name and pairs of service-&gt;config from a list extracted from a group of config files
    /// </summary>
    public class ConfigChooserForm : BaseOKCancelForm
    {
        private IContainer components;
        private DataGridView dgvPairs;
        private Label label1;
        private Label label2;
        private GroupBox groupBox1;
        private TableLayoutPanel tblCredentials;
        private Label label3;
        private Label label4;
        private Label label5;
        private TextBox tbUsername;
        private TextBox tbDomain;
        private CheckBox cbUseCurrentUser;
        private GroupBox gbCredentialType;
        private RadioButton rbIsDomainAccount;
        private RadioButton rbIsLocalAccount;
        private GroupBox groupBox3;
        private Label lblAccountStat;
        private Button btnTryIt;
        private MaskedTextBox tbPassword;
        private ComboBox cbGroup;
        private Label lblAddToGroup;
        private ErrorProvider errorProvider1;
        private GroupBox groupBox2;
        private ToolTip toolTip1;
        private GroupBox gbRuntime;
        private RadioButton rb20;
        private RadioButton rb40;
        /// <summary>
        /// Config file paths searched for service endpoints; BindToUI loads each as XML and skips
        /// any file that fails to load.
        /// </summary>
        private string[] _configFiles;
        /// <summary>
        /// Services sorted by contract, kept as a deferred query, so each Count, First or foreach
        /// runs the ordering again over the caller's sequence; BindToUI and FormClosing call First
        /// on it, so it must hold at least one item.
        /// </summary>
        private IEnumerable<HostArtifact> _servicesToLoad;
        /// <summary>
        /// Holds one entry per grid row, in row order, so row index i maps to
        /// _displayedServices[i]; a service matched in several configs appears once for each
        /// matching row.
        /// </summary>
        private List<HostArtifact> _displayedServices;
        /// <summary>
        /// Group names with null and empty entries removed, offered in the group combo box after
        /// the default group.
        /// </summary>
        private string[] _groups;
        private DataGridViewTextBoxColumn ServiceColumn;
        private DataGridViewTextBoxColumn Configuration;
        private DataGridViewCheckBoxColumn SelectedPair;
        private DataGridViewImageColumn AutoConfigure;
        private Label label6;
        private GroupBox groupBox4;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BraviNo.CS.CyvaTor.Display.Forms.ConfigChooserForm"/> class.
        /// </summary>
        public ConfigChooserForm()
        {
            // Designer setup must run first, since the lines below read and change its controls.
            this.InitializeComponent();

            this._displayedServices = new List<HostArtifact>();

            // The credential table, the credential type box and the Try it button are enabled only
            // when the current-user box is unchecked, each copying the previous one;
            // cbUseCurrentUser_CheckedChanged repeats this chain, and since the designer checks
            // the box, all three start disabled.
            this.tblCredentials.Enabled = !this.cbUseCurrentUser.Checked;
            this.gbCredentialType.Enabled = this.tblCredentials.Enabled;
            this.btnTryIt.Enabled = this.gbCredentialType.Enabled;
            this.lblAccountStat.Text = string.Empty;

            this.Icon = Host.webservice2;

            // Appends the account name from UIHelper in parentheses after the checkbox's "Current
            // user" text.
            this.cbUseCurrentUser.Text += string.Format(" ({0})", UIHelper.GetServiceHostUser());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BraviNo.CS.CyvaTor.Display.Forms.ConfigChooserForm"/> class.
        /// </summary>
        /// <param name="servicesToLoad">
        /// The services to match to config files.
        /// </param>
        /// <param name="configs">
        /// The config files to search.
        /// </param>
        /// <param name="groups">
        /// The groups to choose to add to.
        /// </param>
        public ConfigChooserForm(IEnumerable<HostArtifact> servicesToLoad, string[] configs, string[] groups)
            : this()
        {
            this._configFiles = configs;

            // BindToUI adds grid rows in this order, so the rows appear sorted by contract.
            this._servicesToLoad = from s in servicesToLoad orderby s.Contract select s;

            this._groups = (from g in groups where !string.IsNullOrEmpty(g) select g).ToArray();

            // BindToUI calls First on the services, so an empty servicesToLoad throws
            // InvalidOperationException here.
            this.BindToUI();
        }

        /// <summary>
        /// Gets a value indicating whether [use current user].
        /// </summary>
        public bool UseLoggedInUser
        {
            get
            {
                return this.cbUseCurrentUser.Checked;
            }
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string Username
        {
            get
            {
                return this.tbUsername.Text;
            }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        public string Domain
        {
            get
            {
                return this.tbDomain.Text;
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password
        {
            get
            {
                return this.tbPassword.Text;
            }
        }

        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string GroupName
        {
            get
            {
                // Typed or selected combo text wins; otherwise the first service's group is used,
                // and with no services the default group ID.
                if (!string.IsNullOrEmpty(this.cbGroup.Text))
                {
                    return this.cbGroup.Text;
                }

                if (this._servicesToLoad != null && this._servicesToLoad.Count() > 0)
                {
                    return this._servicesToLoad.First().GroupName;
                }

                return Group.DefaultGroupID;
            }
        }

        /// <summary>
        /// Gets the selected service pairs.
        /// </summary>
        public IEnumerable<HostArtifact> SelectedServices { get; private set; }

        /// <summary>
        ///  Dispose the component, conditional by action  
        /// </summary>               
        protected override void Dispose(bool disposing)
        {
            // Designer components such as the error provider and tooltip are released only on
            // explicit disposal; the base class handles the rest.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component controls etc.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.dgvPairs = new DataGridView();
            this.label1 = new Label();
            this.label2 = new Label();
            this.groupBox1 = new GroupBox();
            this.btnTryIt = new Button();
            this.lblAccountStat = new Label();
            this.groupBox3 = new GroupBox();
            this.gbCredentialType = new GroupBox();
            this.rbIsDomainAccount = new RadioButton();
            this.rbIsLocalAccount = new RadioButton();
            this.cbUseCurrentUser = new CheckBox();
            this.tblCredentials = new TableLayoutPanel();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.tbUsername = new TextBox();
            this.tbDomain = new TextBox();
            this.tbPassword = new MaskedTextBox();
            this.lblAddToGroup = new Label();
            this.cbGroup = new ComboBox();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.groupBox2 = new GroupBox();
            this.toolTip1 = new ToolTip(this.components);
            this.rb40 = new RadioButton();
            this.gbRuntime = new GroupBox();
            this.rb20 = new RadioButton();
            this.ServiceColumn = new DataGridViewTextBoxColumn();
            this.Configuration = new DataGridViewTextBoxColumn();
            this.SelectedPair = new DataGridViewCheckBoxColumn();
            this.AutoConfigure = new DataGridViewImageColumn();
            this.label6 = new Label();
            this.groupBox4 = new GroupBox();
            this.mainPanel.SuspendLayout();
            ((ISupportInitialize)(this.dgvPairs)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.gbCredentialType.SuspendLayout();
            this.tblCredentials.SuspendLayout();
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.gbRuntime.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();

            // mainPanel
            //                 
            this.mainPanel.Controls.Add(this.groupBox4);
            this.mainPanel.Controls.Add(this.label6);
            this.mainPanel.Controls.Add(this.gbRuntime);
            this.mainPanel.Controls.Add(this.groupBox2);
            this.mainPanel.Controls.Add(this.groupBox1);
            this.mainPanel.Controls.Add(this.label2);
            this.mainPanel.Controls.Add(this.label1);
            this.mainPanel.Controls.Add(this.dgvPairs);
            this.mainPanel.Size = new System.Drawing.Size(689, 520);

            // dgvPairs
            // 
            this.dgvPairs.AllowUserToAddRows = false;
            this.dgvPairs.AllowUserToDeleteRows = false;
            this.dgvPairs.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.dgvPairs.BackgroundColor = System.Drawing.Color.White;
            this.dgvPairs.BorderStyle = BorderStyle.None;
            this.dgvPairs.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPairs.Columns.AddRange(new DataGridViewColumn[] { this.ServiceColumn, this.Configuration, this.SelectedPair, this.AutoConfigure });
            this.dgvPairs.Location = new System.Drawing.Point(15, 96);
            this.dgvPairs.MultiSelect = false;
            this.dgvPairs.Name = "dgvPairs";
            this.dgvPairs.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dgvPairs.RowHeadersVisible = false;
            this.dgvPairs.Size = new System.Drawing.Size(662, 185);
            this.dgvPairs.TabIndex = 1;
            this.dgvPairs.CellContentClick += new DataGridViewCellEventHandler(this.dgvPairs_CellContentClick);
            this.dgvPairs.CellMouseEnter += new DataGridViewCellEventHandler(this.dgvPairs_CellMouseEnter);
            this.dgvPairs.CellValueChanged += new DataGridViewCellEventHandler(this.dgvPairs_CellValueChanged);
            this.dgvPairs.CurrentCellDirtyStateChanged += new EventHandler(this.dgvPairs_CurrentCellDirtyStateChanged);

            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(109, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "lblSelectedPath";

            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label2.Location = new System.Drawing.Point(12, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Selected Path:";

            // groupBox1
            // 
            this.groupBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right));
            this.groupBox1.Controls.Add(this.btnTryIt);
            this.groupBox1.Controls.Add(this.lblAccountStat);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.gbCredentialType);
            this.groupBox1.Controls.Add(this.cbUseCurrentUser);
            this.groupBox1.Controls.Add(this.tblCredentials);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.groupBox1.Location = new System.Drawing.Point(15, 336);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(660, 178);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Run As";

            // btnTryIt
            // 
            this.btnTryIt.Location = new System.Drawing.Point(19, 153);
            this.btnTryIt.Name = "btnTryIt";
            this.btnTryIt.Size = new System.Drawing.Size(70, 24);
            this.btnTryIt.TabIndex = 7;
            this.btnTryIt.Text = "Try it";
            this.btnTryIt.UseVisualStyleBackColor = true;
            this.btnTryIt.Click += new EventHandler(this.btnTryIt_Click);

            // lblAccountStat
            // 
            this.lblAccountStat.AutoSize = true;
            this.lblAccountStat.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            this.lblAccountStat.ForeColor = System.Drawing.Color.DarkRed;
            this.lblAccountStat.Location = new System.Drawing.Point(99, 159);
            this.lblAccountStat.Name = "lblAccountStat";
            this.lblAccountStat.Size = new System.Drawing.Size(89, 13);
            this.lblAccountStat.TabIndex = 8;
            this.lblAccountStat.Text = "account is invalid";

            // groupBox3
            // 
            this.groupBox3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right));
            this.groupBox3.Location = new System.Drawing.Point(19, 42);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(613, 5);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;

            // gbCredentialType
            // 
            this.gbCredentialType.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.gbCredentialType.Controls.Add(this.rbIsDomainAccount);
            this.gbCredentialType.Controls.Add(this.rbIsLocalAccount);
            this.gbCredentialType.Location = new System.Drawing.Point(322, 57);
            this.gbCredentialType.Name = "gbCredentialType";
            this.gbCredentialType.Size = new System.Drawing.Size(161, 81);
            this.gbCredentialType.TabIndex = 6;
            this.gbCredentialType.TabStop = false;
            this.gbCredentialType.Text = "Credential Type";

            // rbIsDomainAccount
            // 
            this.rbIsDomainAccount.AutoSize = true;
            this.rbIsDomainAccount.Location = new System.Drawing.Point(22, 47);
            this.rbIsDomainAccount.Name = "rbIsDomainAccount";
            this.rbIsDomainAccount.Size = new System.Drawing.Size(120, 17);
            this.rbIsDomainAccount.TabIndex = 1;
            this.rbIsDomainAccount.Text = "is a domain account";
            this.rbIsDomainAccount.UseVisualStyleBackColor = true;

            // rbIsLocalAccount
            // 
            this.rbIsLocalAccount.AutoSize = true;
            this.rbIsLocalAccount.Checked = true;
            this.rbIsLocalAccount.Location = new System.Drawing.Point(22, 24);
            this.rbIsLocalAccount.Name = "rbIsLocalAccount";
            this.rbIsLocalAccount.Size = new System.Drawing.Size(108, 17);
            this.rbIsLocalAccount.TabIndex = 0;
            this.rbIsLocalAccount.TabStop = true;
            this.rbIsLocalAccount.Text = "is a local account";
            this.rbIsLocalAccount.UseVisualStyleBackColor = true;

            // cbUseCurrentUser
            // 
            this.cbUseCurrentUser.AutoSize = true;
            this.cbUseCurrentUser.Checked = true;
            this.cbUseCurrentUser.CheckState = CheckState.Checked;
            this.cbUseCurrentUser.Location = new System.Drawing.Point(19, 19);
            this.cbUseCurrentUser.Name = "cbUseCurrentUser";
            this.cbUseCurrentUser.Size = new System.Drawing.Size(83, 17);
            this.cbUseCurrentUser.TabIndex = 5;
            this.cbUseCurrentUser.Text = "Current user";
            this.cbUseCurrentUser.UseVisualStyleBackColor = true;
            this.cbUseCurrentUser.CheckedChanged += new EventHandler(this.cbUseCurrentUser_CheckedChanged);

            // tblCredentials
            // 
            this.tblCredentials.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.tblCredentials.ColumnCount = 2;
            this.tblCredentials.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22.45614F));
            this.tblCredentials.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 77.54386F));
            this.tblCredentials.Controls.Add(this.label3, 0, 0);
            this.tblCredentials.Controls.Add(this.label4, 0, 1);
            this.tblCredentials.Controls.Add(this.label5, 0, 2);
            this.tblCredentials.Controls.Add(this.tbUsername, 1, 0);
            this.tblCredentials.Controls.Add(this.tbDomain, 1, 2);
            this.tblCredentials.Controls.Add(this.tbPassword, 1, 1);
            this.tblCredentials.Location = new System.Drawing.Point(19, 54);
            this.tblCredentials.Name = "tblCredentials";
            this.tblCredentials.RowCount = 3;
            this.tblCredentials.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblCredentials.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblCredentials.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tblCredentials.Size = new System.Drawing.Size(285, 84);
            this.tblCredentials.TabIndex = 0;

            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = DockStyle.Bottom;
            this.label3.Location = new System.Drawing.Point(3, 11);
            this.label3.Name = "label3";
            this.label3.Padding = new Padding(0, 0, 0, 4);
            this.label3.Size = new System.Drawing.Size(58, 17);
            this.label3.TabIndex = 0;
            this.label3.Text = "Username:";

            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = DockStyle.Bottom;
            this.label4.Location = new System.Drawing.Point(3, 39);
            this.label4.Name = "label4";
            this.label4.Padding = new Padding(0, 0, 0, 4);
            this.label4.Size = new System.Drawing.Size(58, 17);
            this.label4.TabIndex = 1;
            this.label4.Text = "Password:";

            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = DockStyle.Bottom;
            this.label5.Location = new System.Drawing.Point(3, 67);
            this.label5.Name = "label5";
            this.label5.Padding = new Padding(0, 0, 0, 4);
            this.label5.Size = new System.Drawing.Size(58, 17);
            this.label5.TabIndex = 2;
            this.label5.Text = "Domain:";

            // tbUsername
            // 
            this.tbUsername.Dock = DockStyle.Top;
            this.tbUsername.Location = new System.Drawing.Point(67, 3);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(215, 20);
            this.tbUsername.TabIndex = 4;

            // tbDomain
            // 
            this.tbDomain.Dock = DockStyle.Top;
            this.tbDomain.Location = new System.Drawing.Point(67, 59);
            this.tbDomain.Name = "tbDomain";
            this.tbDomain.Size = new System.Drawing.Size(215, 20);
            this.tbDomain.TabIndex = 6;

            // tbPassword
            // 
            this.tbPassword.Dock = DockStyle.Top;
            this.tbPassword.Location = new System.Drawing.Point(67, 31);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(215, 20);
            this.tbPassword.TabIndex = 5;

            // lblAddToGroup
            // 
            this.lblAddToGroup.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblAddToGroup.Image = global::BraviNo.CS.CyvaTor.Resources.Host.folder__arrow;
            this.lblAddToGroup.ImageAlign = ContentAlignment.MiddleLeft;
            this.lblAddToGroup.Location = new System.Drawing.Point(6, 15);
            this.lblAddToGroup.Name = "lblAddToGroup";
            this.lblAddToGroup.Size = new System.Drawing.Size(149, 23);
            this.lblAddToGroup.TabIndex = 5;
            this.lblAddToGroup.Text = "       Add service(s)  to group : ";
            this.lblAddToGroup.TextAlign = ContentAlignment.MiddleCenter;

            // cbGroup
            // 
            this.cbGroup.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.cbGroup.FormattingEnabled = true;
            this.cbGroup.Location = new System.Drawing.Point(161, 17);
            this.cbGroup.Name = "cbGroup";
            this.cbGroup.Size = new System.Drawing.Size(215, 21);
            this.cbGroup.TabIndex = 6;
            this.toolTip1.SetToolTip(this.cbGroup, "Select an existing group or enter a new one");
            this.cbGroup.TextUpdate += new EventHandler(this.cbGroup_TextUpdate);

            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;

            // groupBox2
            // 
            this.groupBox2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.groupBox2.Location = new System.Drawing.Point(15, 33);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(662, 5);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;

            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 200;
            this.toolTip1.ToolTipIcon = ToolTipIcon.Info;

            // rb40
            // 
            this.rb40.AutoSize = true;
            this.rb40.Location = new System.Drawing.Point(6, 21);
            this.rb40.Name = "rb40";
            this.rb40.Size = new System.Drawing.Size(79, 17);
            this.rb40.TabIndex = 8;
            this.rb40.TabStop = true;
            this.rb40.Text = "v4.0.30319";
            this.rb40.UseVisualStyleBackColor = true;

            // gbRuntime
            // 
            this.gbRuntime.Controls.Add(this.rb20);
            this.gbRuntime.Controls.Add(this.rb40);
            this.gbRuntime.Location = new System.Drawing.Point(12, 44);
            this.gbRuntime.Name = "gbRuntime";
            this.gbRuntime.Size = new System.Drawing.Size(190, 46);
            this.gbRuntime.TabIndex = 9;
            this.gbRuntime.TabStop = false;
            this.gbRuntime.Text = "Selected .NET Runtime";

            // rb20
            // 
            this.rb20.AutoSize = true;
            this.rb20.Location = new System.Drawing.Point(97, 21);
            this.rb20.Name = "rb20";
            this.rb20.Size = new System.Drawing.Size(79, 17);
            this.rb20.TabIndex = 9;
            this.rb20.TabStop = true;
            this.rb20.Text = "v2.0.50727";
            this.rb20.UseVisualStyleBackColor = true;

            // ServiceColumn
            // 
            this.ServiceColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ServiceColumn.HeaderText = "Service";
            this.ServiceColumn.Name = "ServiceColumn";
            this.ServiceColumn.ReadOnly = true;
            this.ServiceColumn.Width = 68;

            // Configuration
            // 
            this.Configuration.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Configuration.HeaderText = "Configuration";
            this.Configuration.Name = "Configuration";
            this.Configuration.ReadOnly = true;

            // SelectedPair
            // 
            this.SelectedPair.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.SelectedPair.HeaderText = "Select?";
            this.SelectedPair.Name = "SelectedPair";
            this.SelectedPair.ToolTipText = "Check to select this pair";
            this.SelectedPair.Width = 49;

            // AutoConfigure
            // 
            this.AutoConfigure.HeaderText = "Create/Edit config?";
            this.AutoConfigure.Name = "AutoConfigure";
            this.AutoConfigure.Resizable = DataGridViewTriState.True;
            this.AutoConfigure.Width = 110;

            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            this.label6.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label6.Location = new System.Drawing.Point(15, 293);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(634, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Note: Select the services that will be hosted.   Click \"Create/Edit config\" to cre" +
    "ate  a valid WCF Service config or edit an existing one";

            // groupBox4
            // 
            this.groupBox4.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.cbGroup);
            this.groupBox4.Controls.Add(this.lblAddToGroup);
            this.groupBox4.Location = new System.Drawing.Point(293, 44);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(382, 46);
            this.groupBox4.TabIndex = 11;
            this.groupBox4.TabStop = false;

            // ConfigChooserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(689, 559);
            this.Name = "ConfigChooserForm";
            this.Text = "Please select the service(s) that will be hosted";
            this.FormClosing += new FormClosingEventHandler(this.ConfigChooserForm_FormClosing);
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            ((ISupportInitialize)(this.dgvPairs)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbCredentialType.ResumeLayout(false);
            this.gbCredentialType.PerformLayout();
            this.tblCredentials.ResumeLayout(false);
            this.tblCredentials.PerformLayout();
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.gbRuntime.ResumeLayout(false);
            this.gbRuntime.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Binds the list to specified UI.
        /// </summary>
        private void BindToUI()
        {
            // Only the first service is consulted for the preselected runtime and for the root
            // path shown in the header label.
            this.BindRuntimeRadioButtons(this._servicesToLoad.First().RuntimeVersion);

            string hostRootpath = Path.GetDirectoryName(this._servicesToLoad.First().ConfigFullPath);

            // bind the host root path
            this.label1.Text = hostRootpath;

            // bind the config paths / file names
            var configsToBind = this._configFiles.Select(file =>
                                    {
                                        // With a null XmlResolver, loading does not fetch external
                                        // resources such as DTDs.
                                        var xmlDoc = new XmlDocument { XmlResolver = null };
                                        try
                                        {
                                            xmlDoc.Load(file);
                                        }
                                        catch
                                        {
                                            // Any load failure, such as a missing file or
                                            // malformed XML, nulls the document so the Where
                                            // filter drops that file instead of failing the
                                            // dialog.
                                            xmlDoc = null;
                                        }

                                        return new { Config = file, XmlDoc = xmlDoc };
                                    }).Where(c => c.XmlDoc != null);

            // Counted once because the default checkbox state below depends on it.
            int numServices = this._servicesToLoad.Count();
            foreach (HostArtifact service in this._servicesToLoad)
            {
                // XPath from WCFConfig for this service's endpoint; a config matches when it
                // selects a node.
                var svcXpath = WCFConfig.serviceEndpointXpath(service.ServiceName);
                // configsToBind is deferred, so each enumeration of q, and of fq by the foreach
                // and again by Count, loads and parses every config file again.
                var q = from cfg in configsToBind
                        select new { Config = cfg.Config, MatchedNode = cfg.XmlDoc.SelectSingleNode(svcXpath) };

                var fq = (from a in q
                          where a.MatchedNode != null
                          select a);

                // With exactly one service, each of its matching rows starts checked; with two or
                // more, all rows start unchecked. Example: one service found in two configs gives
                // two checked rows.
                var singleMatch = numServices == 1;


                foreach (var match in fq)
                {
                    // A service already hosted with the same name, version and path gets a grey,
                    // read-only row, so its checkbox cannot be changed.
                    var isAlreadyHosted = HostingManager.Instance.GetHostedService(
                            service.ServiceName, service.ServiceVersion, service.Path) != null;
                    
                    // Cells follow the column order: service name, config file name without
                    // directory, Select? flag, edit icon; the other handlers read them by index 0
                    // to 3.
                    this.dgvPairs.Rows.Add(service.ServiceName, Path.GetFileName(match.Config), singleMatch, Host.paper_content_pencil_16);
                    var i = dgvPairs.Rows.Count - 1;
                    var thisRow = this.dgvPairs.Rows[i];
                    if (isAlreadyHosted)
                    {
                        thisRow.DefaultCellStyle = new DataGridViewCellStyle { ForeColor = Color.Gray };
                        thisRow.ReadOnly = true;
                    }

                    // Added right after its row so row and list indexes stay aligned, which
                    // FormClosing relies on.
                    this._displayedServices.Add(service);
                }

                // we don't have a config file for this service, so add it in as an empty one to create
                if (fq.Count() == 0)
                {
                    // A service with no matching config still gets one unchecked row with an empty
                    // config cell; clicking its edit icon generates a config.
                    singleMatch = false;
                    this._displayedServices.Add(service);
                    this.dgvPairs.Rows.Add(service.ServiceName, "", singleMatch, Host.paper_content_pencil_16);
                    
                    Logger.logWarn(string.Format("The service {0} was not found in any of the config files", service.ServiceName));
                }
            }

            // bind the list of groups
            this.cbGroup.Items.Clear();
            // The default group is always the first item. It is skipped in the loop so it never
            // appears twice.
            this.cbGroup.Items.Add(Group.DefaultGroupID);
            foreach (var name in this._groups.Where(name => name != Group.DefaultGroupID))
            {
                if (name != null)
                {
                    this.cbGroup.Items.Add(name);
                }
            }

            // The group the services were loaded for (the group selected in the tree) is chosen
            // when it is listed, the default group otherwise.
            var loadedFor = this._servicesToLoad.Select(s => s.GroupName).FirstOrDefault();
            // IndexOf returns -1 when the loaded-for group is not listed, and Math.Max turns that
            // into 0, the default group. Example: groups {"A","B"} give items [default, A, B], so
            // services loaded for "B" select index 2.
            this.cbGroup.SelectedIndex = Math.Max(0, this.cbGroup.Items.IndexOf(loadedFor ?? Group.DefaultGroupID));
        }

        /// <summary>
        /// runtimeversion must not be null, since StartsWith is called on it. "v4.0…" with .NET 4
        /// installed enables and checks only 4.0; "v2.0…" checks 2.0 and enables 4.0 only if
        /// installed; anything else checks 4.0 when installed and 2.0 otherwise.
        /// </summary>
        private void BindRuntimeRadioButtons(string runtimeversion)
        {
            var rt = FrameworkReaderOps.instance;

            var fw40Installed = rt.IsFramework4Installed();

            if (runtimeversion.StartsWith("v4.0"))
            {
                if (fw40Installed)
                {
                    this.rb20.Enabled = false;
                    this.rb40.Enabled = true;
                    this.rb40.Checked = true;
                    return;
                }

                // force hosting on v2.0
            }

            // A "v4.0" version without .NET 4 installed does not match here and falls to the final
            // branch, which checks 2.0.
            if (runtimeversion.StartsWith("v2.0"))
            {
                this.rb20.Enabled = true;
                this.rb40.Enabled = fw40Installed;
                this.rb20.Checked = true;
                return;
            } 
            
            if (fw40Installed)
            {
                this.rb20.Enabled = false;
                this.rb40.Enabled = true;
                this.rb40.Checked = true;
            }
            else
            {
                this.rb20.Enabled = true;
                this.rb40.Enabled = false;
                this.rb20.Checked = true;
            }
        }

        /// <summary>
        /// The base handler, which closes the dialog, runs only when the run-as account checks out;
        /// otherwise the dialog stays open and lblAccountStat shows the result.
        /// </summary>
        protected override void OnOKClick(object sender, EventArgs args)
        {
            if (this.CheckTargetHostIdentity())
            {
                base.OnOKClick(sender, args);
            }
        }

        protected override void OnCancelClick(object sender, EventArgs args)
        {
            base.OnCancelClick(sender, args);
        }

        /// <summary>
        /// Handles every close, whether by OK, Cancel or the window's close box, so
        /// SelectedServices is rebuilt each time from the checked rows.
        /// </summary>
        private void ConfigChooserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            var pairs = new List<HostArtifact>();

            // The runtime is the checked radio button's text, e.g. "v2.0.50727"; whenever rb20 is
            // unchecked, rb40's text is used.
            var runtime = this.rb20.Checked ? this.rb20.Text : this.rb40.Text;

            foreach (DataGridViewRow row in this.dgvPairs.Rows)
            {
                var cell = row.Cells[2] as DataGridViewCheckBoxCell;
                var i = row.Index;

                // Convert.ToBoolean maps a null cell value to false, so such rows count as
                // unchecked.
                if (Convert.ToBoolean(cell.Value))
                {
                    // Service name and config file come from the row cells; full name, version,
                    // contract and REST flag come from the aligned _displayedServices entry; both
                    // paths use the first service's path; the ID is -1; credentials are the text
                    // boxes' contents.
                    HostArtifact pair = HostArtifactOps.createHostArtifact(this.GroupName,
                                                                           -1,
                                                                           row.Cells[0].Value.ToString(),
                                                                           this._displayedServices[i].ServiceFullName,
                                                                           this._displayedServices[i].ServiceVersion,
                                                                           this._displayedServices[i].Contract,
                                                                           this._servicesToLoad.First().Path,
                                                                           Path.Combine(
                                                                               this._servicesToLoad.First().Path,
                                                                               row.Cells[1].Value.ToString()),
                                                                           this.tbUsername.Text,
                                                                           this.tbPassword.Text,
                                                                           this.tbDomain.Text,
                                                                           this._displayedServices[i].IsREST,
                                                                           runtime);
                    pairs.Add(pair);
                }
            }

            this.SelectedServices = pairs.AsEnumerable();
        }

        private void cbUseCurrentUser_CheckedChanged(object sender, EventArgs e)
        {
            this.tblCredentials.Enabled = !this.cbUseCurrentUser.Checked;
            this.gbCredentialType.Enabled = this.tblCredentials.Enabled;
            this.btnTryIt.Enabled = this.gbCredentialType.Enabled;
        }

        private void btnTryIt_Click(object sender, EventArgs e)
        {
            this.CheckTargetHostIdentity();
        }

        /// <summary>
        /// Checks the target host identity.
        /// </summary>
        /// <returns>true ok</returns>
        private bool CheckTargetHostIdentity()
        {
            // With the current-user box checked, no check runs and the result is true.
            bool valid = true;

            if (!this.cbUseCurrentUser.Checked)
            {
                try
                {
                    this.lblAccountStat.Text = "Checking...";
                    Thread.Sleep(200);
                    // Both radio buttons sit in one group box, so only one is checked and only one
                    // of the two checks sets valid.
                    if (this.rbIsDomainAccount.Checked)
                    {
                        valid = Utils.domainUserIsValid(this.tbUsername.Text, this.tbPassword.Text, this.tbDomain.Text);
                    }

                    if (this.rbIsLocalAccount.Checked)
                    {
                        valid = Utils.localUserIsValid(this.tbUsername.Text, this.tbPassword.Text);
                    }

                    if (valid)
                    {
                        this.lblAccountStat.ForeColor = Color.Green;
                        this.lblAccountStat.Text = "Account is valid.";
                    }
                    else
                    {
                        this.lblAccountStat.ForeColor = Color.DarkRed;
                        this.lblAccountStat.Text = "Account is invalid";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the checks counts as invalid; its message is appended to
                    // the label and also shown in a message box.
                    this.lblAccountStat.ForeColor = Color.DarkRed;
                    this.lblAccountStat.Text = "Account is invalid" + ex.Message;
                    MessageBox.Show(this, ex.Message, "Error validating account");
                    valid = false;
                }
            }

            return valid;
        }

        private void cbGroup_TextUpdate(object sender, EventArgs e)
        {
            // Whitespace-only text also gets the error icon. The icon is only a visual warning,
            // since OnOKClick does not consult the error provider.
            if (string.IsNullOrEmpty(this.cbGroup.Text.Trim()))
            {
                this.errorProvider1.SetError(this.cbGroup, "Group cannot be empty!");
                this.errorProvider1.SetIconAlignment(this.cbGroup, ErrorIconAlignment.MiddleRight);
            }
            else
            {
                // Clear removes every error this provider holds, and the only one it is given here
                // is on cbGroup.
                this.errorProvider1.Clear();
            }
        }

        private void dgvPairs_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // Finds the "Create/Edit config?" column by header text, ignoring case; that
                // column is index 3, so ColumnIndex - 2 is the config file column.
                if (dgvPairs.Columns[e.ColumnIndex].HeaderText.ToLowerInvariant().EndsWith("edit config?"))
                {
                    var ac = dgvPairs.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    var cfgcell = dgvPairs.Rows[e.RowIndex].Cells[e.ColumnIndex - 2];
                    var fileName = cfgcell.Value as string;
                    // An empty or missing file name means the row has no config yet, and the
                    // tooltip then offers to create one.
                    var hasConfigFile = !string.IsNullOrEmpty(fileName);
                    if (hasConfigFile)
                    {
                        ac.ToolTipText = "Click to edit the config file";
                    }
                    else
                    {
                        ac.ToolTipText = "Check to create auto-create a config file for this service";
                    }
                }
            }
        }

        private void dgvPairs_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Commits a checkbox click at once instead of when the cell loses focus, so the Select?
        /// value is current when CellValueChanged fires and when the form closes.
        /// </summary>
        private void dgvPairs_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (this.dgvPairs.IsCurrentCellDirty)
            {
                this.dgvPairs.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dgvPairs_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                if (dgvPairs.Columns[e.ColumnIndex].HeaderText.ToLowerInvariant().EndsWith("edit config?"))
                {
                    var ac = dgvPairs.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    var cfgCell = dgvPairs.Rows[e.RowIndex].Cells[e.ColumnIndex - 2];
                    
                    // Clicking an edit icon on a row's image cell reaches here; the service name
                    // in column 0 is the key to its artifact.
                    var svc = dgvPairs.Rows[e.RowIndex].Cells[0].Value.ToString();

                    // find the matching artifact and its path
                    var ar = this._displayedServices.Find(p => p.ServiceName == svc);
                    // xmlCfg receives the full config path and xmlTxt the pretty-printed XML to
                    // edit; an empty xmlTxt means no editor opens.
                    var xmlCfg = string.Empty;
                    var xmlTxt = string.Empty;

                    if (cfgCell.Value == null || string.IsNullOrEmpty(cfgCell.Value.ToString()))
                    {
                        // The file name embeds a CRC of the service's full name, so the same
                        // service always gets the same generated name in its path.
                        var fileName = string.Format("Auto-{0}-gen.config", Utils.computeCrc(ar.ServiceFullName));
                        xmlCfg = Path.Combine(ar.Path, fileName);
                        var template = WCFConfigTemplateOps.template;
                        var config = template.GetConfig(ar.Contract, svc, ar.IsREST);
                        var xml = new XmlDocument();
                        xml.LoadXml(config);
                        // Tracing is enabled for this service and path in the template XML before
                        // it is pretty-printed for the editor.
                        WCFConfigTraceOps.enableTracing(xml, ar.Path, svc);
                        xmlTxt = Utils.xmlPrettyPrint(System.Text.Encoding.UTF8, xml.OuterXml);
                    }
                    else
                    {
                        xmlCfg = Path.Combine(ar.Path, cfgCell.Value.ToString());
                        // If the named file does not exist, xmlTxt stays empty and no editor
                        // opens.
                        if (File.Exists(xmlCfg))
                        {
                            xmlTxt = Utils.xmlPrettyPrint(System.Text.Encoding.UTF8, Utils.fileToString(xmlCfg));
                        }
                    }

                    if (!string.IsNullOrEmpty(xmlTxt))
                    {
                        var frmEditXml = new XmlTextEditDialog(xmlCfg, xmlTxt);
                        // Only on OK does the config cell take the file name, so a generated
                        // config becomes the row's config and FormClosing combines that name with
                        // the service path.
                        if (frmEditXml.ShowDialog(this) == DialogResult.OK)
                        {
                            xmlTxt = frmEditXml.DocumentText;
                            cfgCell.Value = Path.GetFileName(xmlCfg);
                        }
                    }
                }
            }
        }
    }
}
