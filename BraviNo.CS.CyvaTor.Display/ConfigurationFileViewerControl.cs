/*
 * Shows one configuration file at a time in an XML editor and lets the user search it, save it to
 * disk, open it in an external editor, turn tracing and performance counter settings on or off,
 * validate it, and store a copy in a database table. DisplayDetails must run before the file-based
 * toolbar actions, because they read ItemOnDisplay, which DisplayDetails sets. Each displayed path
 * gets one directory watcher, kept in CfgWatchers. Saving stops and replaces that watcher so the
 * control's own write does not raise the reload prompt. Edits that rewrite the XML go through
 * OperateOnXml, while validation runs on a worker thread and reports back through the hosting UI
 * context.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.TextEditor.Document;
using BraviNo.CS.CyvaTor.Common;
using BraviNo.CS.CyvaTor.Display.Controls;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using System.Linq;
using BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig;
using BraviNo.FS.CyvaTor.DynamicHosting;
using ICSharpCode.TextEditor;
using System.Security.Principal;

#endregion

namespace BraviNo.CS.CyvaTor.Display
{
  public class ConfigurationFileViewerControl : UserControl, IControlNodeDisplay<ConfigFileControlNodeFactory>
  {
    /// <summary>
    /// Keeps the track of the watchers of the config files this control opened, one per config file.
    /// </summary>
    Dictionary<string, IDirectoryWatcher> CfgWatchers = new Dictionary<string, IDirectoryWatcher>();

    /// <summary>
    /// Table of stored service configurations, built once in the constructor from the DB helper's
    /// provider name and connection string. The keep-config callback inserts or updates rows
    /// through it.
    /// </summary>
    private Table _table;

    private IContainer components;
    private ToolStrip toolStrip1;
    private ToolStripTextBox tsTextToSearch;
    private ToolStripButton tsbSearch;
    private ToolStripButton tsbSave;
    private XmlEditorControl xmlEditorControl1;
    private ToolTip toolTip1;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem toolStripMenuItem1;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripButton tsbEditWith;
    private ToolStripSplitButton tsbEnableTrace;
    private ToolStripMenuItem enabledToolStripMenuItem;
    private ToolStripMenuItem disableToolStripMenuItem;
    private ToolStripButton tsbRemember;
    private ToolStripDropDownButton toolStripDropDownButton1;
    private ToolStripMenuItem enableToolStripMenuItem;
    private ToolStripMenuItem perfDisable;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem perfAll;
    private ToolStripMenuItem perfSvcOnly;
    private ToolStripButton tsbValidate;

    /// <summary>
    /// Null until DisplayDetails first runs. The save, edit-with, trace, performance and
    /// keep-config handlers and the watcher callbacks all dereference it, so they rely on a file
    /// having been displayed.
    /// </summary>
    public ConfigFileControlNodeFactory ItemOnDisplay {get; private set;}
    private List<DataField> _fieldsToSave = new List<DataField>();

    public ConfigurationFileViewerControl()
    {
      // Must run first, since the lines after it adjust controls it creates.
      this.InitializeComponent();
      // Mono sizes a ToolStripTextBox to its text, so the empty search box got no width: it keeps its 150 px.
      tsTextToSearch.TextBox.MinimumSize = new Size(150, 0);
      // Mono lays right-aligned items from the strip's right end, under the overflow button (16 px)
      // when that shows: off Windows its room is kept free.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT) toolStrip1.Padding += new Padding(0, 0, 16, 0);
      xmlEditorControl1._XmlDocumentHasChanged += (object sender, IDocument args) => {
      };

      // The external editor button stays enabled only when a path is configured and that file
      // exists at construction time. It is not checked again later.
      if (string.IsNullOrEmpty(Utils.svcConfigEditorExe) || !System.IO.File.Exists(Utils.svcConfigEditorExe))
      {
        tsbEditWith.Enabled = false;
      }
      _table = StoredServiceConfigTableOps.getInstanceForCS(DBHelper.dbProviderName, DBHelper.tsqlConString);
    }

    /// <summary>
    /// Writes the editor text as it stands, with no XML check, to the displayed file. For a
    /// web.config inside a bin folder, such as site\bin\web.config, it first writes the same text
    /// over site\web.config, but only if that file already exists.
    /// </summary>
    void tsbSave_Click(object sender, EventArgs e)
    {
      var xmlContent = xmlEditorControl1.GetDocumentText();
      var isWebApplicationConfig = IsWebApplicationConfig(ItemOnDisplay.ConfigFile);
      if (isWebApplicationConfig)
      {
        var binDir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(ItemOnDisplay.ConfigFile));
        var webCfg = System.IO.Path.Combine(binDir.Parent.FullName, "web.config");
        if (System.IO.File.Exists(webCfg))
        {
          System.IO.File.WriteAllText(webCfg, xmlContent);
        }
      }

      // prevent some config watcher to report that necessity to "Reload" the config when we ourselves save the file ..
      if (CfgWatchers.ContainsKey(ItemOnDisplay.ConfigFile))
      {
        CfgWatchers[ItemOnDisplay.ConfigFile].StopWatch();
      }
      System.IO.File.WriteAllText(ItemOnDisplay.ConfigFile, xmlContent);
      // The indexer replaces the stopped watcher, or adds an entry when the path had none.
      // Creating it after the write keeps the write itself unreported.
      CfgWatchers[ItemOnDisplay.ConfigFile] = CreateConfigWatcher(ItemOnDisplay);
    }

    /// <summary>
    /// Determines if the config is a "web.config" located in a "bin" folder. In such case it is also saved
    /// over the "web.config" of the parent folder
    /// </summary>
    bool IsWebApplicationConfig(string cfgFullPath)
    {
      // Both parts are lower-cased, so Web.Config in a BIN folder matches too. GetFileName on the
      // directory yields its last segment, e.g. "bin" from site\bin.
      var cfgDir = System.IO.Path.GetDirectoryName(cfgFullPath).ToLowerInvariant();
      var cfgFile = System.IO.Path.GetFileName(cfgFullPath).ToLowerInvariant();
      return cfgFile == "web.config" && System.IO.Path.GetFileName(cfgDir) == "bin";
    }

    void tsbSearch_Click(object sender, EventArgs e)
    {
      xmlEditorControl1.FindNext(false, false, tsTextToSearch.Text);
    }

    void tsbEditWith_Click(object sender, EventArgs e)
    {
      Utils.launchNewProcess(Utils.svcConfigEditorExe, ItemOnDisplay.ConfigFile);
    }

    void tsTextToSearch_KeyDown(object sender, KeyEventArgs e)
    {
      // Return in the search box runs the same forward search as the button.
      if (e.KeyCode == Keys.Return)
      {
        xmlEditorControl1.FindNext(false, false, tsTextToSearch.Text);
      }
    }

    #region IControlNodeDisplay implementation
    /// <summary>
    /// The file is read before anything changes. If the read fails, the control keeps showing and
    /// acting on the previous item.
    /// </summary>
    public void DisplayDetails(ConfigFileControlNodeFactory item)
    {
      var fileContent = System.IO.File.ReadAllText(item.ConfigFile);
      xmlEditorControl1.LoadXml(fileContent);
      ItemOnDisplay = item;
      // Watchers are keyed by path, so only the first display of a file in this control creates
      // one. Later displays of it reuse it.
      if (!CfgWatchers.ContainsKey(item.ConfigFile))
      {
        var w = CreateConfigWatcher(item);
        CfgWatchers.Add(item.ConfigFile, w);
      }
    }

    /// <summary>
    /// Watches the file's directory, filtered to its file name, and starts watching before
    /// returning. The caller keeps the watcher and is responsible for stopping it.
    /// </summary>
    private IDirectoryWatcher CreateConfigWatcher(ConfigFileControlNodeFactory item)
    {
      string cfgFilename = System.IO.Path.GetFileName(item.ConfigFile);
      var w = Watcher.watcherForFile(System.IO.Path.GetDirectoryName(item.ConfigFile), cfgFilename);
      // Only a change of the file this control shows then asks; another file is read afresh when
      // it is displayed again.
      w.FileChangedEvent += (obj, args) =>
      {
        if (ItemOnDisplay.ConfigFile != item.ConfigFile) return;
        // ask if the user wants to reload !
        var caption = "Please confirm";
        string question = string.Format("The config file {0} was modified.  Reload?", cfgFilename);
        var dlg = MessageBox.Show(question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (dlg == DialogResult.Yes)
        {
          // A Yes reloads from disk and replaces any unsaved edits in the editor.
          var fileContent = System.IO.File.ReadAllText(ItemOnDisplay.ConfigFile);
          xmlEditorControl1.LoadXml(fileContent);
        }
      };
      w.StartWatch();
      return w;
    }
    #endregion

    void tsbEnableTrace_Click(object sender, EventArgs e)
    {

    }

    void enabledToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Tracing is set up from the displayed item's Path and ServiceName. The transform edits the
      // document in place and returns it.
      Func<XmlDocument, XmlDocument> fnEnableTrace = (doc) =>
      {
        WCFConfigTraceOps.enableTracing(doc, ItemOnDisplay.Path, ItemOnDisplay.ServiceName);
        return doc;
      };
      OperateOnXml(fnEnableTrace, "Unable to add tracing configuration elements");
    }

    void disableToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Func<XmlDocument, XmlDocument> fnDisableTrace = (doc) =>
      {
        WCFConfigTraceOps.disableTracing(doc);
        return doc;
      };
      OperateOnXml(fnDisableTrace, "Unable to disable tracing");
    }

    /// <summary>
    /// Parses the current editor text, hands the document to the transform, then reloads the editor
    /// with its OuterXml. PreserveWhitespace stays false, so insignificant whitespace is dropped on
    /// load and the reloaded text loses its original indentation.
    /// </summary>
    private void OperateOnXml(Func<XmlDocument, XmlDocument> action, string actionDescription)
    {
      var doc = new XmlDocument();
      try
      {
        doc.LoadXml(xmlEditorControl1.GetDocumentText());
        doc = action(doc);
        xmlEditorControl1.LoadXml(doc.OuterXml);
      }
      catch (XmlException)
      {
        // The editor keeps its text whenever the failure comes before the reload.
        MessageBox.Show(string.Format("{0}. Configuration is not a valid xml.", actionDescription));
      }
      catch (Exception ex)
      {
        // Any other failure, from the transform or the reload, is shown with its message after the
        // description.
        MessageBox.Show(string.Format("{0}. {1}", actionDescription, ex.Message));
      }
    }

    /// <summary>
    /// Opens a non-modal entry form seeded by CreateDataEntryFields, and fnUpdateDB receives the
    /// form's fields.
    /// </summary>
    void tsbRemember_Click(object sender, EventArgs e)
    {
      var fields = CreateDataEntryFields();
      Action<IEnumerable<DataField>> fnUpdateDB = (IEnumerable<DataField> allFields) =>
      {
        // Fields are found by label, so these labels must match those in CreateDataEntryFields.
        // First throws if one is missing, and Convert throws if the ID text is not a number.
        var idField = allFields.First(f => f.Label == "ID");
        var id = Convert.ToInt32(idField.Text);
        var cfgValue = allFields.First(f => f.Label == "Configuration").Text;
        var descriptionValue = allFields.First(f => f.Label == "Description").Text;
        var savedBy = allFields.First(f => f.Label == "Saved By").Text;
        // The hidden ID starts at -1, so the first submit inserts. Writing the new id back means
        // that, if the form passes the same field objects again, a later submit updates that row.
        // Example: insert returns 7, ID becomes "7", and the next submit calls UpdateRow(7, ...).
        if (id <= 0)
        {
          // handle insert
          var insertedId = _table.InsertRow(ItemOnDisplay.ServiceName, ItemOnDisplay.ServiceVersion, ItemOnDisplay.ServiceFullName, cfgValue, descriptionValue, savedBy);
          idField.Text = insertedId.ToString();
          _fieldsToSave = allFields.ToList();
        }
        else
        {
          // handle update
          _table.UpdateRow(id, cfgValue, descriptionValue, savedBy);
        }
      };
      Action<int> onDelete = null;
      var winForm = new DataEntryForm("Store configuration", 0, fields, fnUpdateDB, onDelete);
      winForm.StartPosition = FormStartPosition.CenterScreen;
      winForm.Show();
    }


    /// <summary>
    /// Takes a snapshot of the editor text and the current Windows account name at click time, so
    /// later edits in the editor do not reach the form.
    /// </summary>
    private List<DataField> CreateDataEntryFields()
    {
      // initial field values:
      var serviceName = ItemOnDisplay.ServiceName;
      var version = ItemOnDisplay.ServiceVersion;
      var assemblyName = ItemOnDisplay.ServiceFullName;
      var configurationContent = xmlEditorControl1.GetDocumentText();
      var description = "{Please enter a description}";
      var win = WindowsIdentity.GetCurrent();
      var identityName = win.Name;
      var fields = new List<DataField>()
      {
         new DataField(
          EntryType.Hidden,
          "ID",
          "-1",
          false, false),

        new DataField(
          EntryType.SingleLine,
          "Service Name",
          serviceName,
          false,false),

        new DataField(
          EntryType.SingleLine,
          "Service Version",
          version,
          false,false),

        new DataField(
          EntryType.SingleLine,
          "Assembly",
          assemblyName,
          false,false),

        new DataField(
          EntryType.SingleLine,
          "Description",
          description,
          false,true),

        new DataField(
          EntryType.SingleLine,
          "Saved By",
          identityName,
          false,true),

        new DataField(
          EntryType.MultilineEditor,
          "Configuration",
          configurationContent,
          true,true)
      };
      return fields;
    }

    void tsTextToSearch_Click(object sender, EventArgs e)
    {
    }

    void toolStrip1_KeyDown(object sender, KeyEventArgs e)
    {
      // Return pressed while the strip has focus runs the same search as the button, with the
      // strip passed as sender.
      if (e.KeyCode == Keys.Return)
      {
        this.tsbSearch_Click(toolStrip1, e);
      }
    }

    void perfDisable_Click(object sender, EventArgs e)
    {
      Func<XmlDocument, XmlDocument> fnDisablePerfCounter = (doc) =>
      {
        WCFConfigTraceOps.disablePerfCounters(doc);
        return doc;
      };
      OperateOnXml(fnDisablePerfCounter, "Unable to disable performance counters");
    }

    /// <summary>
    /// Each performance counter item wraps one transform in OperateOnXml. All and ServiceOnly
    /// differ only in which enable call runs.
    /// </summary>
    void perfAll_Click(object sender, EventArgs e)
    {
      Func<XmlDocument, XmlDocument> fnEnablePerfCounter = (doc) =>
      {
        WCFConfigTraceOps.enablePerfCounters_All(doc);
        return doc;
      };
      OperateOnXml(fnEnablePerfCounter, "Unable to disable performance counters");
    }

    void perfSvcOnly_Click(object sender, EventArgs e)
    {
      Func<XmlDocument, XmlDocument> fnEnablePerfCounter = (doc) =>
      {
        WCFConfigTraceOps.enablePerfCounters_SvcOnly(doc);
        return doc;
      };
      OperateOnXml(fnEnablePerfCounter, "Unable to disable performance counters");
    }

    void tsbValidate_Click(object sender, EventArgs e)
    {
      // Three validators run over one text snapshot taken before the worker starts, so edits made
      // during validation are not checked.
      var validators = new List<IXmlValidator>()
      {
        new WellFormedValidator(), 
        new DotNetConfigXsdValidator(), 
        new ExternalConnectionsAppConfigValidator()
      };

      tsbValidate.Image = Host.wait_16;
      var cfgValidator = new DotNetConfigValidator(validators);
      var content = xmlEditorControl1.GetDocumentText();
      
      var validationThread = new ThreadExecute<bool>(() =>
      {
        try
        {
          var res = cfgValidator.Validate(content);
          // Send runs the block on the UI context and waits for it. res.First is the pass flag,
          // and res.Second is the report shown in a window on failure.
          HostingManager.Instance.UIContext.Value.Send(_ =>
          {
            tsbValidate.Image = Host.tick;
            if (res.First)
            {
              MessageBox.Show("Config is valid");
            }
            else
            {
              var frm = new TextBoxForm("Configuration failed validation!", res.Second);
              frm.Show();
            }
          }, null);
        }
        finally
        {
          // Resets the icon even when Validate throws, so the wait image is replaced in either
          // case. On success the icon is set twice.
          HostingManager.Instance.UIContext.Value.Send(_ => { tsbValidate.Image = Host.tick; }, null);
        }
        return true;
      });
      validationThread.Start();
    }

    /// <summary>
    /// When disposing, stops every watcher in CfgWatchers so none keeps prompting for this control
    /// after it is gone.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      if (disposing)
      {
        foreach (var w in CfgWatchers.Values) w.StopWatch();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The editor is added before the strip. Docking handles the last-added control first, so the
    /// strip takes the top 25 px and the editor fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.toolStrip1 = new ToolStrip();
      this.tsbSearch = new ToolStripButton();
      this.tsTextToSearch = new ToolStripTextBox();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.tsbSave = new ToolStripButton();
      this.toolStripSeparator2 = new ToolStripSeparator();
      this.tsbEditWith = new ToolStripButton();
      this.tsbEnableTrace = new ToolStripSplitButton();
      this.enabledToolStripMenuItem = new ToolStripMenuItem();
      this.disableToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripDropDownButton1 = new ToolStripDropDownButton();
      this.enableToolStripMenuItem = new ToolStripMenuItem();
      this.perfAll = new ToolStripMenuItem();
      this.perfSvcOnly = new ToolStripMenuItem();
      this.perfDisable = new ToolStripMenuItem();
      this.toolStripSeparator3 = new ToolStripSeparator();
      this.tsbRemember = new ToolStripButton();
      this.tsbValidate = new ToolStripButton();
      this.toolTip1 = new ToolTip(this.components);
      this.contextMenuStrip1 = new ContextMenuStrip(this.components);
      this.toolStripMenuItem1 = new ToolStripMenuItem();
      this.xmlEditorControl1 = new XmlEditorControl();
      this.toolStrip1.SuspendLayout();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      //
      // toolStrip1
      //
      this.toolStrip1.Items.AddRange(new ToolStripItem[] {
        this.tsbSearch,
        this.tsTextToSearch,
        this.toolStripSeparator1,
        this.tsbSave,
        this.toolStripSeparator2,
        this.tsbEditWith,
        this.tsbEnableTrace,
        this.toolStripDropDownButton1,
        this.toolStripSeparator3,
        this.tsbRemember,
        this.tsbValidate});
      this.toolStrip1.Location = new Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new Size(857, 25);
      this.toolStrip1.TabIndex = 1;
      this.toolStrip1.Text = "toolStrip1";
      this.toolStrip1.KeyDown += new KeyEventHandler(this.toolStrip1_KeyDown);
      //
      // tsbSearch
      //
      this.tsbSearch.Alignment = ToolStripItemAlignment.Right;
      this.tsbSearch.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.tsbSearch.Image = Host.binocular__arrow;
      this.tsbSearch.ImageTransparentColor = Color.Magenta;
      this.tsbSearch.Name = "tsbSearch";
      this.tsbSearch.Padding = new Padding(5, 0, 5, 0);
      this.tsbSearch.Size = new Size(30, 22);
      this.tsbSearch.Text = "Search";
      this.tsbSearch.Click += new EventHandler(this.tsbSearch_Click);
      //
      // tsTextToSearch
      //
      this.tsTextToSearch.Alignment = ToolStripItemAlignment.Right;
      this.tsTextToSearch.BorderStyle = BorderStyle.FixedSingle;
      this.tsTextToSearch.Name = "tsTextToSearch";
      this.tsTextToSearch.Size = new Size(150, 25);
      this.tsTextToSearch.KeyDown += new KeyEventHandler(this.tsTextToSearch_KeyDown);
      this.tsTextToSearch.Click += new EventHandler(this.tsTextToSearch_Click);
      //
      // toolStripSeparator1
      //
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size(6, 25);
      //
      // tsbSave
      //
      this.tsbSave.Image = Host.disk;
      this.tsbSave.ImageTransparentColor = Color.Magenta;
      this.tsbSave.Name = "tsbSave";
      this.tsbSave.Size = new Size(72, 22);
      this.tsbSave.Text = "Save File";
      this.tsbSave.ToolTipText = "Save and refresh the WCF service";
      this.tsbSave.Click += new EventHandler(this.tsbSave_Click);
      //
      // toolStripSeparator2
      //
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new Size(6, 25);
      //
      // tsbEditWith
      //
      this.tsbEditWith.Image = Host.SvcConfigEditor_16;
      this.tsbEditWith.ImageTransparentColor = Color.Magenta;
      this.tsbEditWith.Name = "tsbEditWith";
      this.tsbEditWith.Size = new Size(82, 22);
      this.tsbEditWith.Text = "Edit with ..";
      this.tsbEditWith.ToolTipText = "Edit with SvcConfigEditor.";
      this.tsbEditWith.Click += new EventHandler(this.tsbEditWith_Click);
      //
      // tsbEnableTrace
      //
      this.tsbEnableTrace.DropDownItems.AddRange(new ToolStripItem[] {
        this.enabledToolStripMenuItem,
        this.disableToolStripMenuItem});
      this.tsbEnableTrace.Image = Host.task__pencil;
      this.tsbEnableTrace.ImageTransparentColor = Color.Magenta;
      this.tsbEnableTrace.Name = "tsbEnableTrace";
      this.tsbEnableTrace.Size = new Size(68, 22);
      this.tsbEnableTrace.Text = "Trace";
      this.tsbEnableTrace.Click += new EventHandler(this.tsbEnableTrace_Click);
      //
      // enabledToolStripMenuItem
      //
      this.enabledToolStripMenuItem.Name = "enabledToolStripMenuItem";
      this.enabledToolStripMenuItem.Size = new Size(112, 22);
      this.enabledToolStripMenuItem.Text = "Enable";
      this.enabledToolStripMenuItem.Click += new EventHandler(this.enabledToolStripMenuItem_Click);
      //
      // disableToolStripMenuItem
      //
      this.disableToolStripMenuItem.Name = "disableToolStripMenuItem";
      this.disableToolStripMenuItem.Size = new Size(112, 22);
      this.disableToolStripMenuItem.Text = "Disable";
      this.disableToolStripMenuItem.Click += new EventHandler(this.disableToolStripMenuItem_Click);
      //
      // toolStripDropDownButton1
      //
      this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
        this.enableToolStripMenuItem,
        this.perfDisable});
      this.toolStripDropDownButton1.Image = Host.chart_up_color;
      this.toolStripDropDownButton1.ImageTransparentColor = Color.Magenta;
      this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
      this.toolStripDropDownButton1.Size = new Size(155, 22);
      this.toolStripDropDownButton1.Text = "Performance Counters";
      //
      // enableToolStripMenuItem
      //
      this.enableToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        this.perfAll,
        this.perfSvcOnly});
      this.enableToolStripMenuItem.Name = "enableToolStripMenuItem";
      this.enableToolStripMenuItem.Size = new Size(112, 22);
      this.enableToolStripMenuItem.Text = "Enable";
      //
      // perfAll
      //
      this.perfAll.Name = "perfAll";
      this.perfAll.Size = new Size(136, 22);
      this.perfAll.Text = "All";
      this.perfAll.Click += new EventHandler(this.perfAll_Click);
      //
      // perfSvcOnly
      //
      this.perfSvcOnly.Name = "perfSvcOnly";
      this.perfSvcOnly.Size = new Size(136, 22);
      this.perfSvcOnly.Text = "ServiceOnly";
      this.perfSvcOnly.Click += new EventHandler(this.perfSvcOnly_Click);
      //
      // perfDisable
      //
      this.perfDisable.Name = "perfDisable";
      this.perfDisable.Size = new Size(112, 22);
      this.perfDisable.Text = "Disable";
      this.perfDisable.Click += new EventHandler(this.perfDisable_Click);
      //
      // toolStripSeparator3
      //
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new Size(6, 25);
      //
      // tsbRemember
      //
      this.tsbRemember.Image = Host.receipt__plus;
      this.tsbRemember.ImageTransparentColor = Color.Magenta;
      this.tsbRemember.Name = "tsbRemember";
      this.tsbRemember.Size = new Size(90, 22);
      this.tsbRemember.Text = "Keep config";
      this.tsbRemember.ToolTipText = "Save the config file to the internal database";
      this.tsbRemember.Click += new EventHandler(this.tsbRemember_Click);
      //
      // tsbValidate
      //
      this.tsbValidate.Image = Host.tick;
      this.tsbValidate.ImageTransparentColor = Color.Magenta;
      this.tsbValidate.Name = "tsbValidate";
      this.tsbValidate.Size = new Size(69, 22);
      this.tsbValidate.Text = "Validate";
      this.tsbValidate.Click += new EventHandler(this.tsbValidate_Click);
      //
      // contextMenuStrip1
      //
      this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
        this.toolStripMenuItem1});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new Size(181, 26);
      //
      // toolStripMenuItem1
      //
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new Size(180, 22);
      this.toolStripMenuItem1.Text = "toolStripMenuItem1";
      //
      // xmlEditorControl1
      //
      this.xmlEditorControl1.Dock = DockStyle.Fill;
      this.xmlEditorControl1.Location = new Point(0, 25);
      this.xmlEditorControl1.Name = "xmlEditorControl1";
      this.xmlEditorControl1.Size = new Size(857, 334);
      this.xmlEditorControl1.TabIndex = 2;
      //
      // ConfigurationFileViewerControl
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.xmlEditorControl1);
      this.Controls.Add(this.toolStrip1);
      this.Name = "ConfigurationFileViewerControl";
      this.Size = new Size(857, 359);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
