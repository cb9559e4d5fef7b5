/*
 * Shows the data types of a RAPID scope in a list so the user can pick one, with OK and Cancel
 * items. The constructor stores the scope and switch flag, creates the resource manager, builds
 * the list view, names it, then fills it. The resource manager must exist before
 * InitializeComponent, and the list view before ABBinit and FillList. Each list item carries its
 * SymbolInfo in Tag, which Type reads back as the chosen name.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using Rapid=DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    using Windows=DRAVEVIO.Robotics.Tps.Windows.Forms;

    internal class DataTypeDialog : Windows.GTPUMasterDialog_Input1
    {        
        /// <summary>
        /// Constructs an instance of this class
        /// </summary>
        /// <param name="showSwitch">Include SWITCH type</param>
        /// <param name="scopeUrl">The scope url</param>
        public DataTypeDialog(bool showSwitch, string scopeUrl) : base()
        {
            try
            {
                _bShowSwitch = showSwitch;
                _scopeUrl = scopeUrl;
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
                ABBinit();
        
                ActionItemEnabled = true;
                ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
                CancelItemEnabled = true;
                CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
                this.Menu = new Windows.MainMenu();
                FillList();
                Name = "DataTypeDlg";
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "DataTypeDialog", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DataTypeDialog", e);
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected, since SelectedIndex is then negative.
        /// </summary>
        public string Type
        {
            get
            {
                string DataType = string.Empty;

                try
                {
                    if (_lvDataType.SelectedIndex >= 0)
                    {
                        DataType = ((Rapid.SymbolInfo)(_lvDataType.Items[_lvDataType.SelectedIndex].Tag)).Name;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Type", e);
                }
                return DataType;
            }
        }
 
        /// <summary>
        /// Sets the dialog icon, title and labels from the resource manager, and places a 640 by
        /// 222 list view in MainPanel with three columns of 640 / 3 = 213 pixels each, only the
        /// first having a header text.
        /// </summary>
        private void InitializeComponent()
        {
            _lvDataType = new Windows.ListView();

            #region DataTypeDialog

            Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            Text = _tpsRM.GetString("VIEWRCO_TXT_FUNCDATATITLE");

            this.LabelDescription.Text = _tpsRM.GetString("VIEWRCO_TXT_FUNCDATA");
            this.LabelItemType.Text = string.Empty;
            this.LabelItem.Text = string.Empty;
            this.LabelAction.Text = _tpsRM.GetString("VIEWRCO_TXT_FUNCDATAACTION");
            #endregion

            #region dataTypeListView
            // Create a listview
            this._lvDataType.Location = new System.Drawing.Point(0, 0);
            this._lvDataType.Size = new System.Drawing.Size(640, 222);

            _lvDataType.View = System.Windows.Forms.View.SmallIcon;
            _lvDataType.ForeColor = System.Drawing.Color.Green;
            _lvDataType.ShowNumberOfItems = true;

            _lvDataType.ShowSelection = true;
            _lvDataType.SelectionEnabledOverScrollbuttons = true;

            Windows.ColumnHeader dataTypeColHeaders = new Windows.ColumnHeader();
            dataTypeColHeaders.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTPARTYPEH");
            dataTypeColHeaders.Width = this._lvDataType.Width / 3;

            _lvDataType.Columns.Add(dataTypeColHeaders);

            dataTypeColHeaders = new Windows.ColumnHeader();
            dataTypeColHeaders.Text = string.Empty;
            dataTypeColHeaders.Width = this._lvDataType.Width / 3;

            _lvDataType.Columns.Add(dataTypeColHeaders);

            dataTypeColHeaders = new Windows.ColumnHeader();
            dataTypeColHeaders.Text = string.Empty;
            dataTypeColHeaders.Width = this._lvDataType.Width / 3;

            _lvDataType.Columns.Add(dataTypeColHeaders);

            MainPanel.Controls.Add(this._lvDataType);

            #endregion
        }

        private void ABBinit()
        {
    
            this._lvDataType.Name = "DataTypeDlgLV";

        }
        /// <summary>
        /// The IsDisposed check makes a repeated call do nothing; the list view is only disposed
        /// when disposing is true, while base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            try
            {
                if (!IsDisposed)
                {
                    if(disposing)
                    {
                   
                        if(_lvDataType!= null)
                        {
                            _lvDataType.Dispose();
                        }
                        _lvDataType = null;
                    }
                    base.Dispose( disposing );
                }
            }
            catch ( Exception e )
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        private void FillList()
        {
            try
            {
                _lvDataType.Items.Clear();
                _lvDataType.SuspendLayout();

                // The using block disposes the browser once the types are read, even if
                // GetDataTypes throws.
                using (Rapid.RapidDataBrowser browser = new Dcl.Rapid.RapidDataBrowser())
                {
                    // An empty scope URL is replaced by "RAPID".
                    Rapid.SymbolInfo[] datatypes = browser.GetDataTypes(_scopeUrl == string.Empty ? "RAPID" : _scopeUrl);
                    foreach (Rapid.SymbolInfo s in datatypes)
                    {
                        Windows.ListViewItem item = new Windows.ListViewItem(s.Name);
                        item.Tag = s;
                        _lvDataType.Items.Add(item);
                    }

                    #region Add SWITCH pseudo datatype
                    if (_bShowSwitch)
                    {
                        // The pseudo type gets a SymbolInfo of its own in Tag, so Type reads it
                        // like the listed types.
                        Rapid.SymbolInfo si = new Rapid.SymbolInfo("switch", "RAPID/switch");
                        Windows.ListViewItem item = new Windows.ListViewItem(si.Name);
                        item.Tag = si;
                        _lvDataType.Items.Add(item);
                    }
                    // Sorting after the switch entry is added puts it in order among the other
                    // types.
                    _lvDataType.Sort();
                    #endregion
                }

                _lvDataType.ResumeLayout();
            }
            catch (GeneralException ge)
            {
                // GeneralException goes to ReThrowException, kept apart from all other exceptions,
                // which go to GenerateException.
                Dcl.ExceptionHelp.ReThrowException(this,
					"FillList", ge);
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this,
					"FillList", e);
            }
        }

        private Windows.ListView _lvDataType;
        private TpsResourceManager _tpsRM;
        private bool _bShowSwitch;
        private string _scopeUrl = string.Empty;
    }
}
