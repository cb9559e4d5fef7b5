/*
 * Provides the abstract base dialog for declaring or editing a Rapid routine. It has controls for
 * name, routine type (PROC, FUNC or TRAP), parameters, return data type, module, local scope and
 * the BACKWARD, ERROR and UNDO handler checkboxes, and it can switch to a panel that previews the
 * declaration text. ActiveRapidScope must run first to set the task, fill the module list and
 * build the title. Init then wraps the RoutineInfo and Module in a Routine, fills the controls
 * through SetValues, and takes the body and handler texts from the module text, using the parsed
 * structure when it is available and a line scan otherwise. ComposeRoutineResult turns the current
 * control state plus given body and handler strings into declaration text, and the static
 * IsValidName checks a new name against the task's symbols.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
//**********************************************************
   // TpsCtrlRoutineDeclaration
//**********************************************************
   public abstract class TpsCtrlRoutineDeclaration : GTPUMasterDialog
   {
      #region Private Member Variables
      /// <summary>
      /// These controls are created in InitializeComponent and placed on MainPanel, except the
      /// handler checkboxes and labels, which the constructor sizes and adds, and _lbResult and
      /// _lbResultText, which the constructor puts on the hidden result panel.
      /// </summary>
      protected System.Windows.Forms.Label 									_lbTitle;
      internal System.Windows.Forms.Label 									_lbName;
      protected System.Windows.Forms.Label 									_lbType;
      protected System.Windows.Forms.Label 									_lbInModule;
      protected System.Windows.Forms.Label 									_lbDataType;
      protected System.Windows.Forms.Label 									_lbParameters;
      protected System.Windows.Forms.Label 									_lbLocalDeclaration;
      private System.Windows.Forms.Label	 								_lbResult;
      protected System.Windows.Forms.TextBox 								_tbName;
      internal DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox 								_cbModule;
      protected System.Windows.Forms.TextBox	 							_tbParameter;
      protected System.Windows.Forms.TextBox 								_tbDataType;
      protected System.Windows.Forms.CheckBox 								_cbLocalDeclaration;
      private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox								_lbResultText;
      protected DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox 								_cbRoutineType;
      protected DRAVEVIO.Robotics.Tps.Windows.Forms.Button 									_btName;
      protected DRAVEVIO.Robotics.Tps.Windows.Forms.Button 									_btParameters;
      protected DRAVEVIO.Robotics.Tps.Windows.Forms.Button 									_btDataType;
      /// <summary>
      /// Bold 16-point Courier New shared by the name, parameter, data type and result text boxes;
      /// this class creates it and disposes it in Dispose.
      /// </summary>
      private Font 										_font16CourierNew;
      protected TpsResourceManager 						_tpsRM;
      /// <summary>
      /// Set by Init; the parameter and data type dialogs read the task URL through it, so those
      /// buttons need Init to have run.
      /// </summary>
      protected Module 									_module;
      protected RoutineInfo 							_routineInfo;
      protected Routine									_routine;
      /// <summary>
      /// _routineDeclaraion is declared here as it stands.
      /// </summary>
      protected String 									_routineDeclaraion;
      /// <summary>
      /// Local data declarations followed by the statements of the routine body, each ending in a
      /// newline, as taken by Init; stays empty when the routine has no statements.
      /// </summary>
      protected String									_routineText = string.Empty;
      protected String									_captionText = string.Empty;
      /// <summary>
      /// Set by ActiveRapidScope; SelectedTaskInfo and DefaultRoutineName read it, so they need
      /// that call to have happened.
      /// </summary>
      protected Task 									_task;
      protected ModuleInfo 							_moduleInfo;
      // Rapid code
      protected String									_indent = string.Empty;
      /// <summary>
      /// Text of each handler's statements taken by Init, ending in a newline; each stays empty
      /// when the routine has no such handler, and the matching checkbox is then left unchecked.
      /// </summary>
      protected String 									_stErrorHandlerText = string.Empty;
      protected String 									_stUndoHandlerText = string.Empty;
      protected String 									_stBackwardHandlerText = string.Empty;

      protected						String				_stRoutSmtListLocal = "  <SMT>\n";
      protected						String				_stRoutSmtListGlobal = " <SMT>\n";
      /// <summary>
      /// Preview fragments that onSeeResult_Click passes to ComposeRoutineResult: a handler keyword
      /// line followed by a placeholder statement line. Each ends in a newline, so the next
      /// fragment or the end keyword starts on a fresh line.
      /// </summary>
      protected						String				ST_ERROR_HANDLER = " ERROR\n  <SMT>\n";
      protected						String				ST_UNDO_HANDLER = " UNDO\n  <SMT>\n";
      protected						String				ST_BWD_HANDLER = " BACKWARD\n  <SMT>\n";
      /// <summary>
      /// Placeholder bodies for the preview; the local one has two leading spaces and the global
      /// one has one, and the local checkbox decides which is used.
      /// </summary>
      protected						String				ST_ROUT_LIST_LOCAL = "  <SMT>\n";
      protected						String				ST_ROUT_LIST_GLOBAL = " <SMT>\n";
      /// <summary>
      /// Text in front of the END keyword on the routine's last line, captured by Init in both of
      /// its paths.
      /// </summary>
      protected						String				_stIndent = string.Empty;
      /// <summary>
      /// Built by SetTitle from task, module and routine names; SetCaption and RoutineTitleText
      /// reuse it.
      /// </summary>
      private 						String				_titleText = string.Empty;
      private 							DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem 			_miResult;
      protected 						System.Windows.Forms.Label 				_lbUndo;
      protected 						System.Windows.Forms.Label 				_lbError;
      protected 						System.Windows.Forms.Label 				_lbBackward;
      protected 						System.Windows.Forms.CheckBox 			_cbUndo;
      protected                  System.Windows.Forms.CheckBox             _cbError;
      protected                  System.Windows.Forms.CheckBox             _cbBackward;

      private 							System.Windows.Forms.Panel 				_pnlResult;
      // RoutineName Arguments
      protected 						bool		  		 	_bAddNewRoutine = false;
      /// <summary>
      /// True only while Init runs, so checkboxes that Init ticks do not raise the removal prompt.
      /// </summary>
      protected 						bool 					_bInit;
      /// <summary>
      /// One entry per parameter, with alternatives nested in the entry they belong to. It is built
      /// from the routine by CreateArgumentNumberArray, replaced when the arguments dialog closes
      /// with OK, and rendered into _tbParameter by CreateParameterText.
      /// </summary>
      private 							ArgumentNumberInfoCollection _argNumberInfos = new ArgumentNumberInfoCollection();
      /// <summary>
      /// Static, so one value is shared by every instance and by the static IsValidName.
      /// </summary>
      private						static		bool				_bIsCopy = false;
      /// <summary>
      /// When true, _cbRoutineType_Changed keeps the parameter and data type controls disabled for
      /// PROC and FUNC.
      /// </summary>
      protected						bool				_bIsMoveOp = false;
	  // dialogs
      private							ArgumentsDialog		_argDialog;

      #endregion

      #region Abstract Methods
      /// <summary>
      /// ActionItem_Click
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected abstract override void ActionItem_Click(object sender, EventArgs e);
      #endregion
      
      #region Public Member Variables
      /// <summary>
      /// When true, IsValidName does not let an existing routine keep its own name, so any symbol
      /// already holding the name counts as a conflict.
      /// </summary>
      public static bool CopyRoutine
      {
         get { return _bIsCopy; }
         set { _bIsCopy = value; }
      }

      /// <summary>
      /// Task/module/routine path without the caption, as built by SetTitle.
      /// </summary>
      public string RoutineTitleText
      {
         get { return _titleText; }
      }

      /// <summary>
      /// Read by SetTitle, so it must be set before ActiveRapidScope for the caption to appear in
      /// the title.
      /// </summary>
      public string CaptionText
      {
         get { return _captionText; }
         set{_captionText = value;}
      }
      
      public string RoutineName
      {
         get { return _tbName.Text.Trim(); }
      }
      
      /// <summary>
      /// Reads _task, so ActiveRapidScope must have been called; name validation creates a
      /// temporary Task from this value.
      /// </summary>
      public virtual TaskInfo SelectedTaskInfo
      {
         get {return _task.Info; }
      }

      /// <summary>
      /// The setter only changes the combo box text and leaves its item list as it is.
      /// </summary>
      public string SelectedModuleName
      {
         set { _cbModule.Text = value; }
         get { return _cbModule.Text; }
      }
      #endregion

      #region Constructor
      /// ***********************************************************
      /// Creates the dialog controls, the result menu item and the
      /// result panel.
      /// ***********************************************************
      /// <summary>
      /// TpsCtrlRoutineDeclaration
      /// </summary>
      public TpsCtrlRoutineDeclaration()
      {
         try
         {
            // The resource manager and the font must exist before InitializeComponent, which reads
            // strings and the icon from _tpsRM and assigns _font16CourierNew to the text boxes.
            _tpsRM = new TpsResourceManager();
            _argNumberInfos = new ArgumentNumberInfoCollection();
            _font16CourierNew = new System.Drawing.Font("Courier New", 16f, System.Drawing.FontStyle.Bold);
            // InitializeComponent creates every control, including the handler checkboxes and
            // labels that the code below positions, so it must run first.
            InitializeComponent();
            ABBinit();

            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            // This menu item toggles between the input panel and the Rapid code preview.
            _miResult = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(_tpsRM.GetString("VIEWRCO_TXT_MENURES"));
            _miResult.Click += new System.EventHandler(this.onSeeResult_Click);
            ((DRAVEVIO.Robotics.Tps.Windows.Forms.Menu)this.Menu).MenuItems.Add(_miResult);

            // Undo handler
            _cbUndo.Size = new System.Drawing.Size(20, 40);
            // The undo checkbox sits at the right edge of the module combo box, on the row of the
            // local checkbox. The combo box spans x 268 to 600, so the 20-wide box starts at 580
            // and y is 216.
            _cbUndo.Location = new System.Drawing.Point(_cbModule.Right - _cbUndo.Width, _cbLocalDeclaration.Top);
            _cbUndo.CheckStateChanged += new System.EventHandler(this._cbUndo_CheckStateChanged);
            this.MainPanel.Controls.Add(_cbUndo);

            _lbUndo.Font = TpsFont.Font12b;
            _lbUndo.Size = new System.Drawing.Size(210, 40);
            // Each handler label is right-aligned against its checkbox: the 210-wide label ends
            // where the checkbox starts, so it starts at 580 - 210 = 370.
            _lbUndo.Location = new System.Drawing.Point(_cbUndo.Left - _lbUndo.Width, _lbLocalDeclaration.Top);
            _lbUndo.Text = _tpsRM.GetString("VIEWRCO_TXT_UNDOHANDLER");
            this.MainPanel.Controls.Add(_lbUndo);

            // Error handler
            _cbError.Size = new System.Drawing.Size(20, 40);
            // The error handler goes on the row below the local checkbox. Its top is the local
            // checkbox bottom (216 + 40 = 256) plus 8, so 264, at x 268.
            _cbError.Location = new System.Drawing.Point(_cbLocalDeclaration.Left, _cbLocalDeclaration.Bottom + 8);
            _cbError.CheckStateChanged += new System.EventHandler(this._cbError_CheckStateChanged);
            this.MainPanel.Controls.Add(_cbError);

            _lbError.Font = TpsFont.Font12b;
            _lbError.Size = new System.Drawing.Size(210, 40);
            // The label row follows the local label instead: 220 + 40 + 8 = 268.
            _lbError.Location = new System.Drawing.Point(_lbLocalDeclaration.Left, _lbLocalDeclaration.Bottom + 8);
            _lbError.Text = _tpsRM.GetString("VIEWRCO_TXT_ERRORHANDLER");
            this.MainPanel.Controls.Add(_lbError);

            // Backward handler
            _cbBackward.Size = new System.Drawing.Size(20, 40);
            // The backward checkbox shares the error handler's row and the undo checkbox's column
            // (x 580).
            _cbBackward.Location = new System.Drawing.Point(_cbUndo.Left, _cbLocalDeclaration.Bottom + 8);
            _cbBackward.CheckStateChanged += new System.EventHandler(this._cbBackward_CheckStateChanged);
            this.MainPanel.Controls.Add(_cbBackward);

            _lbBackward.Font = TpsFont.Font12b;
            _lbBackward.Size = new System.Drawing.Size(210, 40);
            _lbBackward.Location = new System.Drawing.Point(_cbBackward.Left - _lbBackward.Width, _lbLocalDeclaration.Bottom + 8);
            _lbBackward.Text = _tpsRM.GetString("VIEWRCO_TXT_BWDHANDLER");
            this.MainPanel.Controls.Add(_lbBackward);

            // Result panel
            _pnlResult = new System.Windows.Forms.Panel();
            // The result panel overlays MainPanel with the same size and location, and it is added
            // to the form's own Controls, so hiding MainPanel does not hide it.
            _pnlResult.Size = this.MainPanel.Size;
            _pnlResult.Location = this.MainPanel.Location;
            _pnlResult.Visible = false;
            this.Controls.Add(_pnlResult);

            _lbResult.Font = TpsFont.Font12b;
            _lbResult.Location = new System.Drawing.Point(5, 2);
            _lbResult.Size = new System.Drawing.Size(248, 28);
            _lbResult.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLRES");
            _pnlResult.Controls.Add(_lbResult);

            _lbResultText.Font = _font16CourierNew;
            _lbResultText.ForeColor = System.Drawing.Color.Green;
            // The preview text box fills the panel below its title, with a 5-pixel margin at the
            // sides. The title bottom is 2 + 28 = 30, so the height is panel height - 38.
            _lbResultText.Size = new System.Drawing.Size(_pnlResult.Width - 10, _pnlResult.Height - _lbResult.Bottom - 8);
            _lbResultText.Location = new System.Drawing.Point(5, _lbResult.Bottom);
            // Placeholder only; onSeeResult_Click replaces it each time the preview opens.
            _lbResultText.Text = "Proc Main()";
            _lbResultText.Multiline = true;
            _lbResultText.Enabled = true;
            _lbResultText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            _pnlResult.Controls.Add(_lbResultText);

            this.Name = "RtnDec";
         }
         catch(Exception e)
         {
            // Any exception during construction is passed to ExceptionHelp together with the
            // method name.
            ExceptionHelp.GenerateException(this, "TpsCtrlRoutineDeclaration", e);
         }
      }
      #endregion

      #region Public Methods

      /// ***********************************************************
      /// Enables an object to initialize itself.  This method is 
      /// called when TpsCtrlRoutineDeclaration is initialized.
      /// Exceptions from SetValues method are catched in this context,
      /// if SetValues method throws exceptions they will be in message box.
      /// ***********************************************************      
      /// <summary>
      /// Init
      /// </summary>
      /// <param name="routineInfo"></param>
      /// <param name="module"></param>
      public virtual void Init(RoutineInfo routineInfo, Module module)
      {
         try
         {
            // Raised before any checkbox is set below so that the CheckStateChanged handlers do
            // not prompt; it is cleared at the end of the try block.
            _bInit = true;
            _module = module;
            _routineInfo = routineInfo;

            // With the Routine class it is easy to bring in the information that is needed.
            // There also get routine's parameters.
            _routine = new Routine(routineInfo, module);
            // Fills name, type, parameters, data type, module and local flag from the routine
            // before the body texts are taken.
            SetValues(_routine);

            // If the parsed structure at the routine's position is a procedure-declaration node,
            // its section positions are used; otherwise the else branch scans the raw text line by
            // line.
            ObjectChildrenBase ocb = _module.GetObjectChildren(_routine.TextPos);
            ObjectChildrenProcDecl chd = ocb as ObjectChildrenProcDecl;
            if (chd != null)
            {
	            TextPos tc = TextPos.Empty;
	            string explicitLocalDeclText = string.Empty;
	
	            // Local data declarations are put in front of the statements. Column 1 is forced
	            // so the first line keeps its indentation, and a newline is added so the
	            // statements start on a new line.
	            if (chd.GetDataDeclarationList() != TextPos.Empty)
	            {
		            tc = chd.GetDataDeclarationList();
		            tc.StartColumn = 1;
		            explicitLocalDeclText = _module.GetText(tc);
		            if (!explicitLocalDeclText.EndsWith("\n")) explicitLocalDeclText += "\n";
	            }
	            if (chd.GetStatements() != TextPos.Empty)
	            {
		            tc = chd.GetStatements();
		            tc.StartColumn = 1;
		            // With no statements, _routineText keeps its earlier value, and the
		            // declarations taken above are not stored.
		            _routineText = explicitLocalDeclText + _module.GetText(tc) + "\n";
	            }

	            // Only sets the box when a LOCAL keyword is present; SetValues has already set it
	            // from the routine properties.
	            if (chd.GetLocal() != TextPos.Empty)
		            _cbLocalDeclaration.Checked = true;

	            // Each handler's text starts at column 1 of the row after the extent returned by
	            // TextPos.PrecedingExtension for it and the other sections, so whole lines are
	            // taken. Ticking the checkbox here does not prompt, because _bInit is true.
	            if (chd.GetBackwardStatements() != TextPos.Empty)
	            {
		            tc = chd.GetBackwardStatements();
		            TextPos te = TextPos.PrecedingExtension(tc, chd.GetStatements(), chd.GetErrorStatements(), chd.GetUndoStatements());
		            tc.StartRow = te.EndRow + 1;
		            tc.StartColumn = 1;
		            _stBackwardHandlerText = _module.GetText(tc);
		            if (!_stBackwardHandlerText.EndsWith("\n")) _stBackwardHandlerText += "\n";
		            _cbBackward.Checked = true;
	            }

	            if (chd.GetErrorStatements() != TextPos.Empty)
	            {
		            tc = chd.GetErrorStatements();
		            // Same capture as the backward handler, for the error section; the result is
		            // stored in _stErrorHandlerText.
		            TextPos te = TextPos.PrecedingExtension(chd.GetErrorStatements(), chd.GetStatements(), chd.GetBackwardStatements(), chd.GetUndoStatements());
		            tc.StartRow = te.EndRow + 1;
		            tc.StartColumn = 1;
		            _stErrorHandlerText = _module.GetText(tc);
		            if (!_stErrorHandlerText.EndsWith("\n")) _stErrorHandlerText += "\n";
		            _cbError.Checked = true;
	            }

	            if (chd.GetUndoStatements() != TextPos.Empty)
	            {
		            tc = chd.GetUndoStatements();
		            // Same capture for the undo section.
		            TextPos te = TextPos.PrecedingExtension(chd.GetUndoStatements(), chd.GetStatements(), chd.GetErrorStatements(), chd.GetBackwardStatements());
		            tc.StartRow = te.EndRow + 1;
		            tc.StartColumn = 1;
		            _stUndoHandlerText = _module.GetText(tc);
		            if (!_stUndoHandlerText.EndsWith("\n")) _stUndoHandlerText += "\n";
		            _cbUndo.Checked = true;
	            }

	            // Reads the full last row of the routine (column 1 to -1) and keeps what precedes
	            // the first "end", compared without case. For "   ENDPROC" that gives three
	            // spaces; the row must contain "end".
	            String rout = _module.GetText(new TextPos(_module.Info, _routine.TextPos.EndRow, 1, _routine.TextPos.EndRow, -1));
	            _stIndent = rout.Substring(0, rout.ToLower().IndexOf("end"));
            }
            else
            {
	            // Invalid
	            // no routine/data declaration etc
	            // try to extract what we can from the module text
	            // assume no local trap constructs
	            String moduleText = module.GetText(this._routine.TextPos);
	            // ".*" yields each line and also an empty match at every line break. "a\nb" gives
	            // "a", "", "b", "", and an empty line gives two empty matches in a row, which the
	            // loop below uses.
	            MatchCollection lines = System.Text.RegularExpressions.Regex.Matches(moduleText, ".*");
	            System.Text.StringBuilder routineResult = new System.Text.StringBuilder();
	            System.Text.StringBuilder bwdResult = null;
	            System.Text.StringBuilder errorResult = null;
	            System.Text.StringBuilder undoResult = null;
	            // Lines are appended to whichever builder result points at: the body first, then a
	            // handler's builder once its keyword line is seen.
	            System.Text.StringBuilder result = routineResult;

	            // Until firstLineFound is set, lines belong to the declaration header and are
	            // dropped; the line that sets it is dropped as well.
	            bool firstLineFound = false;
	            bool declarationFound = false;
	            int lineCounter = 0;
	            foreach (Match line in lines)
	            {
		            if (!firstLineFound)
		            {
			            // find the first code line
			            if (line.Value.Trim().ToLower().StartsWith("trap") || line.Value.Trim().ToLower().StartsWith("local trap"))
			            {
				            // preserve indent if trap is first, otherwise skip.
				            firstLineFound = line.Value.Substring("trap".Length).Trim() != string.Empty;
				            // For a trap, the header is the TRAP line itself: once
				            // declarationFound is set, the first non-empty line, which is that
				            // TRAP line, ends the header.
				            declarationFound = true;
			            }

			            // For PROC and FUNC, the header ends on the first line holding ')'. For
			            // "PROC main()", that line is skipped and the body starts on the next
			            // line.
			            if (!declarationFound)
				            firstLineFound = line.Value.IndexOf(')') != -1;
			            else if (declarationFound)
				            firstLineFound = line.Value.Trim() != string.Empty;
		            }
		            else
		            {
			            string lcLine = line.Value.Trim().ToLower();
			            // A line starting with ENDPROC, ENDFUNC or ENDTRAP ends the scan; any
			            // other line is appended to the current builder.
			            if (!lcLine.StartsWith("endproc") && !lcLine.StartsWith("endfunc") && !lcLine.StartsWith("endtrap"))
			            {
				            // A keyword line starts a new builder and redirects output. The
				            // keyword line itself is then appended, so in this path the handler
				            // text begins with its BACKWARD, ERROR or UNDO line.
				            if (line.Value.Trim().ToLower().StartsWith("backward"))
				            {
					            bwdResult = new System.Text.StringBuilder();
					            result = bwdResult;
				            }
				            else if (line.Value.Trim().ToLower().StartsWith("error"))
				            {
					            errorResult = new System.Text.StringBuilder();
					            result = errorResult;
				            }
				            else if (line.Value.Trim().ToLower().StartsWith("undo"))
				            {
					            undoResult = new System.Text.StringBuilder();
					            result = undoResult;
				            }

				            // lineCounter is at least 1 here, because the header line was counted
				            // before this branch can run. A lone empty match is only a line break
				            // and adds nothing, while a pair adds one blank line.
				            if (line.Value == string.Empty && lines[lineCounter - 1].Value == string.Empty)
				            {
					            // two adjacent empty matches mark an empty line
					            result.Append("\n");
				            }
				            else if (line.Value != string.Empty)
				            {
					            result.Append(line.Value + "\n");
				            }

			            }
			            else
			            {
				            // The end line's leading text becomes the indent, as in the structured
				            // path.
				            this._stIndent = line.Value.Substring(0, line.Value.ToLower().IndexOf("end"));
				            break;
			            }
		            }
		            lineCounter++;
	            }
	            this._routineText = routineResult.ToString();
	            // A handler checkbox is ticked only when its keyword was met; otherwise the
	            // checkbox and stored text keep the values they had.
	            if (bwdResult != null) { this._stBackwardHandlerText = bwdResult.ToString(); this._cbBackward.Checked = true; }
	            if (errorResult != null) { this._stErrorHandlerText = errorResult.ToString(); this._cbError.Checked = true; }
	            if (undoResult != null) { this._stUndoHandlerText = undoResult.ToString(); this._cbUndo.Checked = true; }
            }
			_bInit = false;
         }
         catch(GeneralException e)
         {
            // GeneralException goes to ReThrowException; any other exception goes to
            // GenerateException.
            ExceptionHelp.ReThrowException(this, "Init", e);
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this, "Init", e);
         }
      }
      #endregion

      #region Protected Methods
      /// *******************************************************************
      /// Composes build in routine Rapid code from given routine text data
      /// and dialog checkboxes
      /// </summary>
      /// <param name="stRoutList"></param>
      /// <param name="stBwdList"></param>
      /// <param name="stErrorList"></param>
      /// <param name="stUndoList"></param>
      /// <param name="stIndent"></param>
      /// <returns></returns>
      protected String ComposeRoutineResult(String stRoutList, String stBwdList, String stErrorList, String stUndoList, String stIndent)
      {
         // Builds "[LOCAL ]PROC name(params)", "[LOCAL ]FUNC type name(params)" or "[LOCAL ]TRAP
         // name", then the body, the selected handlers and the end keyword. With PROC "main", no
         // parameters and the preview strings, the result is "PROC main()\n <SMT>\nENDPROC", with
         // no trailing newline.
         try
         {
				System.Text.StringBuilder Out = new System.Text.StringBuilder();
				string endStr;

				if (_cbLocalDeclaration.Checked)
				{
					Out.Append("LOCAL ");
				}

				// Index 0 is PROC and index 1 is FUNC; any other index takes the TRAP branch.
				if (_cbRoutineType.SelectedIndex == 0)
				{
					Out.Append("PROC ");
               Out.Append(_tbName.Text.Trim());
               Out.Append('(');
					 endStr = "ENDPROC";
				}
				else if (_cbRoutineType.SelectedIndex == 1)
				{
					Out.Append("FUNC ");
               Out.Append(_tbDataType.Text.Trim());
               Out.Append(' ');
               Out.Append(_tbName.Text.Trim());
               Out.Append('(');
					 endStr = "ENDFUNC";
				}
				else
				{
					Out.Append("TRAP ");
					Out.Append(_tbName.Text.Trim()+"\n");
					 endStr = "ENDTRAP";
				}

				 // A trap has no parameter list. For the other types the no-parameter resource
				 // text yields empty parentheses, and any other text is copied between them as
				 // typed.
				 if (_cbRoutineType.SelectedIndex != 2) // trap
				 {
					 String temp = _tbParameter.Text;
					 if (temp != this._tpsRM.GetString("VIEWRCO_TXT_NOPARAM"))
					 {
						 Out.Append(_tbParameter.Text);
					 }
					 Out.Append(")\n");
				 }
              
				Out.Append(stRoutList);
				// BACKWARD is emitted only for PROC, even if its checkbox stayed checked after a
				// type change. ERROR and UNDO follow in that order whenever checked.
				if (_cbRoutineType.SelectedIndex == 0 && this._cbBackward.Checked)
					Out.Append(stBwdList);
				if (this._cbError.Checked)
					Out.Append(stErrorList);
				if (this._cbUndo.Checked)
					Out.Append(stUndoList);

				// The end keyword is put after the given indent; the preview passes an empty
				// indent.
				Out.Append(stIndent + endStr);

				return Out.ToString();
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this,"ComposeRoutineResult", e);
         }
       
         // Reached only after an exception has been handled; the caller then receives an empty
         // string.
         return String.Empty;
      }
      #endregion

      #region Event Handlers

      private void onSeeResult_Click(object sender, EventArgs e)
      {
         try
         {
				 // While the preview is shown, OK and the result menu item are blanked and
				 // disabled, and Cancel is relabelled Close; CancelItem_Click sends that Close
				 // back here to restore the input panel.
				 if (this._pnlResult.Visible == false)//see what's the result in Rapid Code
				 {
					 this.CancelItem.Text = this._tpsRM.GetString("COMMON_TXT_CLOSE");
					 this.ActionItem.Text = string.Empty;
					 this.ActionItem.Enabled = false;

					 this._miResult.Text = string.Empty;
					 this._miResult.Enabled = false;

					 this.MainPanel.Visible = false;

					 String Out;

					 if (this._cbLocalDeclaration.Checked)
					 {
						 // The preview uses placeholder bodies and handlers, not the texts Init
						 // took, so it shows only the declaration frame for the current control
						 // state.
						 Out = ComposeRoutineResult(ST_ROUT_LIST_LOCAL, ST_BWD_HANDLER, ST_ERROR_HANDLER, ST_UNDO_HANDLER, string.Empty);
					 }
					 else
					 {
						 Out = ComposeRoutineResult(ST_ROUT_LIST_GLOBAL, ST_BWD_HANDLER, ST_ERROR_HANDLER, ST_UNDO_HANDLER, string.Empty);
					 }

					 // A multiline TextBox needs "\r\n" to break lines, so each "\n" of the
					 // composed text is widened.
					 this._lbResultText.Text = Out.Replace("\n", "\r\n");

					 this._pnlResult.Visible = true;
				 }
				 else
				 {
					 // Restores the OK/Cancel labels and the result menu item before the panels
					 // are swapped back.
					 this.CancelItem.Text = this._tpsRM.GetString("COMMON_TXT_CANCEL");
					 this.ActionItem.Text = this._tpsRM.GetString("COMMON_TXT_OK");
					 this.ActionItem.Enabled = true;

					 this._miResult.Text = this._tpsRM.GetString("VIEWRCO_TXT_MENURES");
					 this._miResult.Enabled = true;

					 this._pnlResult.Visible = false;

					 this.MainPanel.Visible = true;
				 }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.TraceHandledSystemExceptions(this, "onSeeResult_Click", eRaised);
         }
      }

      /// *******************************************************************
      /// Aligns the format of the dialog to the selected routine type.
      /// *******************************************************************
      /// <summary>
      /// _cbRoutineType_Changed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _cbRoutineType_Changed(object sender, EventArgs e)
      {
         try
         {
            // PROC shows BACKWARD and enables parameters unless _bIsMoveOp; FUNC hides BACKWARD
            // and enables parameters and data type unless _bIsMoveOp; TRAP hides BACKWARD and
            // disables both. Other indexes leave the controls as they are.
            switch(_cbRoutineType.SelectedIndex)
            {
               case 0:
                  _lbBackward.Visible = true;
                  _cbBackward.Visible = true;
                  _tbParameter.Enabled = !_bIsMoveOp;
                  _btParameters.Enabled = !_bIsMoveOp;
                  _lbParameters.Enabled = !_bIsMoveOp;
                  _tbDataType.Enabled = false;
                  _btDataType.Enabled = false;
                  _lbDataType.Enabled = false;
                  break;
               case 1:
                  _lbBackward.Visible = false;
                  _cbBackward.Visible = false;
                  _tbParameter.Enabled = !_bIsMoveOp;
                  _btParameters.Enabled = !_bIsMoveOp;
                  _lbParameters.Enabled = !_bIsMoveOp;
                  _tbDataType.Enabled = !_bIsMoveOp;
                  _btDataType.Enabled = !_bIsMoveOp;
                  _lbDataType.Enabled = !_bIsMoveOp;
                  break;
               case 2:
                  _lbBackward.Visible = false;
                  _cbBackward.Visible = false;
                  _tbParameter.Enabled = false;
                  _btParameters.Enabled = false;
                  _lbParameters.Enabled = false;
                  _tbDataType.Enabled = false;
                  _btDataType.Enabled = false;
                  _lbDataType.Enabled = false;
                  break;
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "_cbRoutineType_Changed", eRaised);
         }
      }

      /// *******************************************************************
      /// Asks for confirmation before the backward handler is removed.
      /// *******************************************************************
      /// <summary>
      /// _cbBackward_CheckStateChanged
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _cbBackward_CheckStateChanged(object sender, EventArgs e)
      {
         try
         {
            // Prompts only when the user unchecks the box on an existing routine. If the answer is
            // No, onBwdHandlerDeleteAck re-checks it; that fires this handler again, and Checked
            // being true stops a second prompt.
            if(_cbBackward.Checked == false && _bAddNewRoutine == false && !_bInit)
            {
               GTPUMessageBox.Show(this, new MessageBoxEventHandler(onBwdHandlerDeleteAck), _tpsRM.GetString("VIEWRCO_TXT_REMBWD"), this.Text,
                          MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "_cbBackward_CheckStateChanged", eRaised);
         }
      }

      /// *******************************************************************
      /// Asks for confirmation before the error handler is removed.
      /// *******************************************************************
      /// <summary>
      /// _cbError_CheckStateChanged
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _cbError_CheckStateChanged(object sender, EventArgs e)
      {
         try 
         {
            // Same rule as the backward checkbox, answered by onErrorHandlerDeleteAck.
            if(this._cbError.Checked == false && this._bAddNewRoutine  == false && !this._bInit)
            {
               GTPUMessageBox.Show(this, new MessageBoxEventHandler(onErrorHandlerDeleteAck), _tpsRM.GetString("VIEWRCO_TXT_REMERR"), this.Text,
                                      MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
         }
         catch (Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "_cbError_CheckStateChanged", eRaised);
         }
      }

      /// *******************************************************************
      /// Asks for confirmation before the undo handler is removed.
      /// *******************************************************************
      /// <summary>
      /// _cbUndo_CheckStateChanged
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _cbUndo_CheckStateChanged(object sender, EventArgs e)
      {
         try
         {
            // Same rule for the undo handler, answered by onUndoHandlerDeleteAck.
            if(this._cbUndo.Checked == false && this._bAddNewRoutine  == false && !this._bInit)
            {
               GTPUMessageBox.Show(this, new MessageBoxEventHandler(onUndoHandlerDeleteAck), _tpsRM.GetString("VIEWRCO_TXT_REMUNDO"), this.Text,
                          MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "_cbUndo_CheckStateChanged", eRaised);
         }
      }

      /// *******************************************************************
      /// Undo handler delete request answer
      /// *******************************************************************
      /// <summary>
      /// onUndoHandlerDeleteAck
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void onUndoHandlerDeleteAck(object sender, MessageBoxEventArgs e)
      {
         try
         {
            // No restores the check; Yes leaves it unchecked, so ComposeRoutineResult leaves the
            // undo text out.
            if(e.DialogResult == DialogResult.No) _cbUndo.Checked = true;
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "onUndoHandlerDeleteAck", eRaised);
         }
      }

      /// *******************************************************************
      /// Backward handler delete request answer
      /// *******************************************************************
      /// <summary>
      /// onBwdHandlerDeleteAck
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void onBwdHandlerDeleteAck(object sender, MessageBoxEventArgs e)
      {
         try
         {
            // No restores the backward check; Yes leaves it unchecked.
            if(e.DialogResult == DialogResult.No) _cbBackward.Checked = true;
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "onBwdHandlerDeleteAck", eRaised);
         }
      }

      /// *******************************************************************
      /// Error handler delete request answer
      /// *******************************************************************
      /// <summary>
      /// onErrorHandlerDeleteAck
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void onErrorHandlerDeleteAck(object sender, MessageBoxEventArgs e)
      {
         try
         {
            // No restores the error check; Yes leaves it unchecked.
            if(e.DialogResult == DialogResult.No) _cbError.Checked = true;
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "onErrorHandlerDeleteAck", eRaised);
         }
      }
      #endregion

      #region Other Methods
      /// *******************************************************************
      /// Closes the dialog after the message box has been acknowledged
      /// *******************************************************************
      /// <summary>
      /// MessageBoxCloseMeHandler
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void MessageBoxCloseMeHandler(object sender, MessageBoxEventArgs e)
      {
         try
         {
            // Callback for ShowMessageAndClose: closes the sender with OK when it is a
            // GTPUMasterDialog, otherwise closes this dialog with OK.
            GTPUMasterDialog SenderDialog = sender as GTPUMasterDialog;
            if(SenderDialog != null)
            {
               SenderDialog.DialogResult = DialogResult.OK;
               SenderDialog.CloseMe();
            }
            else
            {
					this.DialogResult = System.Windows.Forms.DialogResult.OK;
               this.CloseMe();                     
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.HandleException(this, "MessageBoxCloseMeHandler", eRaised);
         }
      }

      /// *******************************************************************
      /// Updates the title and the module list for the given scope.
      /// *******************************************************************
      /// <summary>
      /// ActiveRapidScope
      /// </summary>
      /// <param name="task"></param>
      /// <param name="moduleInfo"></param>
      /// <param name="routineInfo"></param>
      public virtual void ActiveRapidScope(Task task, ModuleInfo moduleInfo, RoutineInfo routineInfo)
      {
         try
         {
            // _task and _moduleInfo must be stored before SetTitle, which reads the fields. The
            // combo box is refilled before its text is set to the module name.
            _task = task;
            _moduleInfo = moduleInfo;
            SetTitle(_task, _moduleInfo, routineInfo);
            AddModulesToModuleCombobox(_task);
            _cbModule.Text = moduleInfo.Name;
         }
         catch(GeneralException e)
         {
            ExceptionHelp.ReThrowException(this, "ActiveRapidScope", e);
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this, "ActiveRapidScope", e);
         }
      }

      /// *******************************************************************
      /// Set title
      /// *******************************************************************
      /// <summary>
      /// SetTitle
      /// </summary>
      /// <param name="t"></param>
      /// <param name="mi"></param>
      /// <param name="ri"></param>
      private void SetTitle(Task t, ModuleInfo mi, RoutineInfo ri)
      {
         try
         {
            string taskTitleName = string.Empty;
            string taskProgName = string.Empty; //..for coordination
            int taskId = -1;

            #region Task
					// Four title forms: program name with task name, program name with task
					// number, task name alone, or task number alone. Which one is used depends on
					// which names are empty.
					taskTitleName = _task.Name;
               taskProgName  = _task.ProgramName;
               taskId        = _task.Number;
               // Coordinated cell

               // check for no name first.
               // this is not necessarily an error
               if (taskProgName != string.Empty)
               {
                  // coordinated
                  if (taskTitleName != string.Empty)
                  {
                     // The formatted text is appended to _titleText, not assigned to it.
                     _titleText += String.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL")
                                        , taskProgName , taskTitleName);
                  }
                  else
                  {
                     _titleText += String.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL1")
                                        , taskProgName , taskId);
                  }
               }
               else
               {
                  if (taskTitleName.Length > 0)
                  {
                     _titleText += String.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL2"),  taskTitleName);
                  }
                  else
                  {
                     _titleText += String.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL3"),  taskId);
                  }
               }
            #endregion

            #region ModuleInfo
            // Module and routine names are added as path segments. A base title X, module
            // "MainModule" and routine "main" give "X/MainModule/main"; the routine part comes
            // from the _routineInfo field.
            if(_moduleInfo != null)
            {
               _titleText = _titleText + "/" + _moduleInfo.Name;
                                    
               #region RoutineInfo
               if (_routineInfo != null)
               {
                  _titleText = _titleText + "/" + _routineInfo.Name;                                                         
               }
               #endregion
            }
            #endregion

            #region TitleText
            // Caption and title are joined by one space; SetCaption uses two.
            this.Text = string.Format("{0} {1}",_captionText, _titleText);
            #endregion

         }
         catch (Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "", eRaised);
         }
      }

      /// *******************************************************************
      /// Fills the module combo box with the editable modules of the task.
      /// *******************************************************************
      /// <summary>
      /// AddModulesToModuleCombobox
      /// </summary>
      /// <param name="task"></param>
      protected void AddModulesToModuleCombobox(Task task)
      {
         try
         {
            if (task != null)
            {
               // The selection handler is detached while the list is cleared and refilled so that
               // the refill does not call it, then reattached. The designer code does not attach
               // it to this combo box, so after any call exactly one subscription remains.
               this._cbModule.SelectedIndexChanged -= new System.EventHandler(this.UpdateResult_Request);
               _cbModule.Items.Clear();

               foreach (ModuleInfo mInfo in task.Modules)
               {
                  // Only modules that are not encoded, not no-view, not read-only and not
                  // view-only are offered. A null task leaves the list untouched.
                  if (mInfo.IsEncoded == false && mInfo.IsNoView == false &&
                     mInfo.IsReadOnly == false && mInfo.IsViewOnly == false)
                  {
                     _cbModule.Items.Add(mInfo.Name);
                  }
               }
               this._cbModule.SelectedIndexChanged += new System.EventHandler(this.UpdateResult_Request);
            }
         }
         catch(GeneralException e)
         {
            // Only GeneralException is caught here; other exceptions reach the caller.
            ExceptionHelp.ReThrowException(this, "AddModulesToModuleCombobox", e);
         }
      }

      /// *******************************************************************
		/// <summary>
      /// Sets Caption and Title
      /// </summary>
      /// <param name="captionText"></param>
      public void SetCaption(String captionText)
      {
         try
         {     
            // Uses the given caption without storing it in _captionText, so a later SetTitle still
            // uses the old caption.
            this.Text = captionText + "  " + _titleText;
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this,"SetCaption", e);
         }
      }

      /// *******************************************************************
      /// Shows a message and closes the dialog when it is acknowledged.
      /// *******************************************************************
      /// <summary>
      /// ShowMessageAndClose
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="message"></param>
      /// <param name="caption"></param>
      protected void ShowMessageAndClose(Control sender, String message, String caption)
      {
         try
         {
            // The box has a hand icon and an OK button; acknowledging it runs
            // MessageBoxCloseMeHandler, which closes the dialog with OK.
            GTPUMessageBox.Show(sender, new MessageBoxEventHandler(MessageBoxCloseMeHandler), message, caption,
                              MessageBoxIcon.Hand, MessageBoxButtons.OK);
         }
         catch(GeneralException e)
         {
            ExceptionHelp.ReThrowException(this, "ShowMessageAndClose", e);
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this, "ShowMessageAndClose", e);
         }
      }

      /// *******************************************************************
      /// Checks close mode
      /// *******************************************************************
      /// <summary>
      /// CancelItem_Click
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected override void CancelItem_Click(object sender, EventArgs e) 
      {
         try
         {
				 // While the preview is visible, Cancel acts as Close for the preview and returns
				 // to the input panel instead of closing the dialog.
				 if (_pnlResult.Visible == false) //if we didn't handle rapid code, we're in more general cases
					 base.CancelItem_Click(sender, e);
				 else                             //we are in rapid code handle case
					 onSeeResult_Click(this._miResult, null);
         }
         catch (Exception eRaised)
         {
            ExceptionHelp.HandleException(this, "CancelItem_Click", eRaised);
         }
      }
      #endregion
      
      #region Common Methods
      /// *******************************************************************
		/// <summary>
      /// Dispose
      /// </summary>
      /// <param name="Disposing"></param>
      protected override void Dispose(bool Disposing) 
      {
         try
         {
            // The IsDisposed guard keeps a second call from disposing the controls, font, routine
            // and arguments dialog again; base.Dispose also runs only inside it.
            if (!this.IsDisposed) 
            {
               if (Disposing) 
               {               
                  _btDataType.Dispose();
                  _btName.Dispose();
                  _btParameters.Dispose();
                  _cbLocalDeclaration.Dispose();
                  _cbRoutineType.Dispose();
                  _font16CourierNew.Dispose();
                  _lbDataType.Dispose();
                  _lbLocalDeclaration.Dispose();
                  _lbParameters.Dispose();
                  _lbInModule.Dispose();
                  _lbName.Dispose();
                  _lbResult.Dispose();
                  _lbResultText.Dispose();
                  _lbTitle.Dispose();
                  _lbType.Dispose();
                  _tbDataType.Dispose();
                  _tbName.Dispose();
                  _tbParameter.Dispose();

						if (_routine != null ) {
							// The Routine and the lazily created arguments dialog are owned by
							// this dialog, so they are released here and the references cleared.
							_routine.Dispose();
							_routine = null;
						}

									
						if (_argDialog != null) _argDialog.Dispose();
						_argDialog = null;
               }
               base.Dispose(Disposing);
            }   
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "Dispose", eRaised);
         }
      }
      #endregion

      #region Windows Form Designer generated code
      /// *******************************************************************
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// *******************************************************************
      /// <summary>
      /// InitializeComponent
      /// </summary>
      private void InitializeComponent()
      {
         this._lbTitle = new System.Windows.Forms.Label();
         this._lbName = new System.Windows.Forms.Label();
         this._lbType = new System.Windows.Forms.Label();
         this._lbInModule = new System.Windows.Forms.Label();
         this._lbDataType = new System.Windows.Forms.Label();
         this._lbParameters = new System.Windows.Forms.Label();
         this._lbLocalDeclaration = new System.Windows.Forms.Label();
         this._lbResult = new System.Windows.Forms.Label();
         this._tbName = new System.Windows.Forms.TextBox();
         this._cbModule = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
         this._tbParameter = new System.Windows.Forms.TextBox();
         this._tbDataType = new System.Windows.Forms.TextBox();
         this._cbLocalDeclaration = new System.Windows.Forms.CheckBox();
         this._lbResultText = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
         this._cbRoutineType = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
         this._btName = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
         this._btParameters = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
         this._btDataType = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._lbUndo = new System.Windows.Forms.Label();
			this._lbError = new System.Windows.Forms.Label();
			this._lbBackward = new System.Windows.Forms.Label();
			this._cbUndo = new System.Windows.Forms.CheckBox();
         this._cbError = new System.Windows.Forms.CheckBox();
			this._cbBackward = new System.Windows.Forms.CheckBox();

         //--------------------------------
         // TpsCtrlRoutineDeclaration
         //--------------------------------
         this.Icon	= this._tpsRM.GetImage("tpu-rapidEditor16.png");

         //--------------------------------
         // _lbTitle
         //--------------------------------
         this._lbTitle.Font = TpsFont.Font12b;
         this._lbTitle.Location = new System.Drawing.Point(5, 2);
         this._lbTitle.Size = new System.Drawing.Size(248, 28);
         this._lbTitle.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECL");
            
         //--------------------------------
         // _lbName
         //--------------------------------
         this._lbName.Font = TpsFont.Font12b;
         this._lbName.Location = new System.Drawing.Point(50, 30);
         this._lbName.Size = new System.Drawing.Size(210, 30);
         this._lbName.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLNAME");

         //--------------------------------
         // _lbType
         //--------------------------------
         this._lbType.Font = TpsFont.Font12b; 
         this._lbType.Location = new System.Drawing.Point(50, 68);
         this._lbType.Size = new System.Drawing.Size(210, 30);
         this._lbType.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLTYPE");

         //--------------------------------
         // _lbParameters
         //--------------------------------
         this._lbParameters.Font = TpsFont.Font12b;
         this._lbParameters.Location = new System.Drawing.Point(50, 106);
         this._lbParameters.Size = new System.Drawing.Size(210, 30);
         this._lbParameters.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLPAR");

         //--------------------------------
         // _lbDataType
         //--------------------------------
         this._lbDataType.Font = TpsFont.Font12b;
         this._lbDataType.Location = new System.Drawing.Point(50, 144);
         this._lbDataType.Size = new System.Drawing.Size(210, 30);
         this._lbDataType.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLDTYE");

         //--------------------------------
         // _lbInModule
         //--------------------------------
         this._lbInModule.Font = TpsFont.Font12b;
         this._lbInModule.Location = new System.Drawing.Point(50, 182);
         this._lbInModule.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLINM");

         //--------------------------------
         // _lbLocalDeclaration
         //--------------------------------
         this._lbLocalDeclaration.Font = TpsFont.Font12b;
         this._lbLocalDeclaration.Location = new System.Drawing.Point(50, 220);
         this._lbLocalDeclaration.Size = new System.Drawing.Size(210, 40);
         this._lbLocalDeclaration.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTLOCALDECL");

         //--------------------------------
         // _tbName
         //--------------------------------
         this._tbName.Font = _font16CourierNew;
         this._tbName.ForeColor = System.Drawing.Color.Green;
         this._tbName.Location = new System.Drawing.Point(268, 26);
         this._tbName.Size = new System.Drawing.Size(232, 30);
         this._tbName.Text = "";
         this._tbName.TextChanged += new System.EventHandler(this.UpdateResult_Request);

         //--------------------------------
         // _cbRoutineType
         //--------------------------------
         this._cbRoutineType.Location = new System.Drawing.Point(268, 64);
         this._cbRoutineType.Size = new System.Drawing.Size(332, 30);
         this._cbRoutineType.Items.Add(this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPEPROC"));
         this._cbRoutineType.Items.Add(this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPEFUNC"));
         this._cbRoutineType.Items.Add(this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPETRAP"));
         this._cbRoutineType.SelectedIndex = 0;
         this._cbRoutineType.SelectedIndexChanged += new System.EventHandler(this._cbRoutineType_Changed);

         //--------------------------------
         // _tbParameter
         //--------------------------------
         this._tbParameter.Font = _font16CourierNew;
         this._tbParameter.ForeColor = System.Drawing.Color.Green;
         this._tbParameter.Location = new System.Drawing.Point(268, 102);
         this._tbParameter.Size = new System.Drawing.Size(232, 30);
         this._tbParameter.Text = "";
         this._tbParameter.TextChanged += new System.EventHandler(this.UpdateResult_Request);

         //--------------------------------
         // _tbDataType
         //--------------------------------
         this._tbDataType.Font = _font16CourierNew;
         this._tbDataType.ForeColor = System.Drawing.Color.Green;
         this._tbDataType.Location = new System.Drawing.Point(268, 140);
         this._tbDataType.Size = new System.Drawing.Size(232, 30);
         this._tbDataType.Text = "";
         this._tbDataType.TextChanged += new System.EventHandler(this.UpdateResult_Request);

         //--------------------------------
         // _cbModule
         //--------------------------------
         this._cbModule.Location = new System.Drawing.Point(268, 182);
         this._cbModule.Size = new System.Drawing.Size(332, 30);

         //--------------------------------
         // _cbLocalDeclaration
         //--------------------------------
         this._cbLocalDeclaration.Location = new System.Drawing.Point(268, 216);
         this._cbLocalDeclaration.Size = new System.Drawing.Size(20, 40);
         this._cbLocalDeclaration.Checked = false;
  
         //--------------------------------
         // _btName
         //--------------------------------
         this._btName.Font = TpsFont.Font12b;
         this._btName.Location = new System.Drawing.Point(500, 26);
         this._btName.Size = new System.Drawing.Size(100, 30);
         this._btName.Click += new System.EventHandler(this.ButtonName_Click);
         this._btName.Text = "ABC...";

         //--------------------------------
         // _btParameters
         //--------------------------------
         this._btParameters.Font = TpsFont.Font12b;
         this._btParameters.Location = new System.Drawing.Point(500, 102);
         this._btParameters.Size = new System.Drawing.Size(100, 30);
         this._btParameters.Click += new System.EventHandler(this.ButtonParameters_Click);
         this._btParameters.Text = "...";

         //--------------------------------
         // _btDataType
         //--------------------------------
         this._btDataType.Font = TpsFont.Font12b;
         this._btDataType.Location = new System.Drawing.Point(500, 140);
         this._btDataType.Size = new System.Drawing.Size(100, 30);
         this._btDataType.Click += new System.EventHandler(this.ButtonDataType_Click);
         this._btDataType.Text = "...";

         this.BackColor = System.Drawing.SystemColors.Window;
         this.MainPanel.Controls.Add(this._btDataType);
         this.MainPanel.Controls.Add(this._btParameters);
         this.MainPanel.Controls.Add(this._btName);
         this.MainPanel.Controls.Add(this._cbRoutineType);
         this.MainPanel.Controls.Add(this._tbDataType);
         this.MainPanel.Controls.Add(this._tbParameter);
         this.MainPanel.Controls.Add(this._tbName);
         this.MainPanel.Controls.Add(this._lbParameters);
         this.MainPanel.Controls.Add(this._lbDataType);
         this.MainPanel.Controls.Add(this._lbLocalDeclaration);
         this.MainPanel.Controls.Add(this._cbLocalDeclaration);
         this.MainPanel.Controls.Add(this._lbInModule);
         this.MainPanel.Controls.Add(this._cbModule);
         this.MainPanel.Controls.Add(this._lbType);
         this.MainPanel.Controls.Add(this._lbName);
         this.MainPanel.Controls.Add(this._lbTitle);

      }
      /// *******************************************************************
      /// Initializes the DRAVEVIO component.
      /// *******************************************************************
      /// <summary>
      /// ABBinit
      /// </summary>
      private void ABBinit()
      {
         // Gives the combo boxes and buttons fixed names; with the form name "RtnDec" set in the
         // constructor they can be found by name.
         this._cbModule.Name = "RtnDecModCbox";
         this._cbRoutineType.Name = "RtnDecRtnTypeCbox";
         this._btName.Name = "RtnDecNameBtn";
         this._btParameters.Name = "RtnDecParBtn";
         this._btDataType.Name = "RtnDecDataTypeBtn";
      }
      #endregion

      #region Routine Parameters METHODS

      /// *******************************************************************
      /// Creates an ArgNumberInfo arraylist from given parameters.
      /// *******************************************************************
      /// <summary>
      /// CreateArgumentNumberArray
      /// </summary>
      /// <param name="routine"></param>
      /// <returns></returns>
      private ArgumentNumberInfoCollection CreateArgumentNumberArray(Routine routine)
      {
         try
         {
            // Walks the parameters from the last to the first, so entries are added in reverse
            // array order. An optional parameter with AltNo above 1 is nested into the most
            // recently added entry instead of becoming one.
            SymbolInfo[] parArr = routine.RoutineParameters;

            ArgumentNumberInfoCollection colArgNumberInfos = new ArgumentNumberInfoCollection();

            for (int i = parArr.Length -1; i >= 0; i--)
            {
               Symbol symbol = new Symbol(parArr[i], _module);

               SymbolData sd = symbol.Properties;
               ArgumentNumberInfo argNumberInfo = new ArgumentNumberInfo();
               argNumberInfo.Name = symbol.Info.Name;

               argNumberInfo.DataType = sd.DataType.ToString();
               argNumberInfo.AltNo = sd.AlternativeParameterNumber;
               argNumberInfo.ArgNo = sd.ParameterNumber;
               argNumberInfo.Required = sd.Required;
               argNumberInfo.Mode = sd.Mode;
               argNumberInfo.Dimensions = sd.Dimension;

               // For parameters [a required, b optional AltNo 2, c optional AltNo 1], c is added
               // first, b is nested into c, and a is added, giving [c{b}, a].
               if(!argNumberInfo.Required && argNumberInfo.AltNo > 1)
               {
                  // The last inserted item.
                  ArgumentNumberInfo tempNumberInfo = colArgNumberInfos[colArgNumberInfos.Count-1];
                  //add this arg as alternative to tempNumberInfo
                  tempNumberInfo.Add(argNumberInfo);
               }
               else
               {
                  //now we know that this arg is not an alternative to the previous one
                  colArgNumberInfos.Add(argNumberInfo);
               }
            }

            return  colArgNumberInfos;
         }
         catch (GeneralException e)
         {
            ExceptionHelp.ReThrowException(this, "CreateArgumentNumberArray", e);
         }
         catch (Exception e)
         {
            ExceptionHelp.GenerateException(this, "CreateArgumentNumberArray", e);
         }

         // Reached only after an exception has been handled; an empty collection is then returned.
         return new ArgumentNumberInfoCollection();
      }

      /// *******************************************************************
      /// Sets routine.
      /// *******************************************************************
      /// <summary>
      /// SetValues
      /// </summary>
      /// <param name="routine"></param>
      protected void SetValues(Routine routine)
      {
         try
         {
				// One space per column before the routine's start; StartColumn 4 gives three
				// spaces, and column 1 gives an empty indent.
				this._indent = new String(' ', routine.TextPos.StartColumn - 1);
				this._tbName.Text = routine.Name;

				String routType = string.Empty;
				// Maps the symbol type to the same resource text used for the type combo box
				// items; any other type leaves the text empty.
				switch (routine.Type)
				{
					case SymbolType.Procedure:
						routType = this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPEPROC");
						break;
					case SymbolType.Function:
						routType = this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPEFUNC");
						break;
					case SymbolType.Trap:
						routType = this._tpsRM.GetString("VIEWRCO_TXT_ROUTTYPETRAP");
						break;
				}  

            _cbRoutineType.Text = routType;
            // The parameters are rebuilt from the routine and rendered into _tbParameter.
            _argNumberInfos = CreateArgumentNumberArray(routine);
            CreateParameterText(_argNumberInfos);
            
            // Ensures the no-parameter text when the box is still empty, which
            // ComposeRoutineResult recognizes.
            if(_tbParameter.Text == "")
            {
               _tbParameter.Text = this._tpsRM.GetString("VIEWRCO_TXT_NOPARAM");
            }

            String dataType = routine.DataType;
            // A null or empty data type, such as a routine without a return type, shows "num" as
            // the default.
            if (dataType != null && dataType != String.Empty && dataType != "")
            {
               _tbDataType.Text = dataType;
            }
            else
            {
               _tbDataType.Text = "num";
            }

           _cbModule.Text = routine.ModuleInfo.Name;

           _cbLocalDeclaration.Checked = routine.Properties.Local;
         }
         catch(GeneralException e)
         {
            ExceptionHelp.ReThrowException(this, "SetValues", e);
         }
         catch(Exception e)
         {
            ExceptionHelp.GenerateException(this, "SetValues", e);
         }
      }

      /// *******************************************************************
      /// Opens an alphanumerical key pad to enter the routine name.
      /// *******************************************************************
      /// <summary>
      /// ButtonName_Click
      /// </summary>
      /// <param name="Sender"></param>
      /// <param name="EventArgs"></param>
      private void ButtonName_Click(object Sender, EventArgs EventArgs)
      {    
         try
         {
            // The key pad opens with the current name. Closing validates an OK result and can keep
            // the pad open, and Closed copies the text and disposes the pad.
            AlphaPad ap = new AlphaPad();
            ap.Closing          += new System.ComponentModel.CancelEventHandler(Alphapad_Closing);
            ap.Closed			     += new EventHandler(Alphapad_Closed);
            ap.SelectedText      = this._tbName.Text;
            ap.Icon              = this.Icon;
            ap.ShowMe(this);
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.HandleException(this, "ButtonName_Click", eRaised);
         }
      }

      /// *******************************************************************
      /// Creates the arguments dialog if needed and shows it.
      /// *******************************************************************
      /// <summary>
      /// ButtonParameters_Click
      /// </summary>
      /// <param name="Sender"></param>
      /// <param name="EventArgs"></param>
      private void ButtonParameters_Click(object Sender, EventArgs EventArgs)
      {    
         try
         {
				 // Created once and reused; the Closed handler is attached only at creation, so it
				 // runs once per close.
				 if (this._argDialog == null) 
				 {
					 this._argDialog = new ArgumentsDialog(this._module.Info.TaskInfo.Url);
					 this._argDialog.Closed += new EventHandler(this.argDialog_Closed);
				 }

            // Re-initialized with the current parameter list on every click, so edits cancelled
            // earlier are discarded.
            this._argDialog.Init(this._argNumberInfos);
            this._argDialog.Text = this.Text;
            this._argDialog.ShowMe(this);
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.HandleException(this, "ButtonParameters_Click", eRaised);
         }
      }

      /// *******************************************************************
      /// Opens the available data type list.
      /// *******************************************************************
      /// <summary>
      /// ButtonDataType_Click
      /// </summary>
      /// <param name="Sender"></param>
      /// <param name="EventArgs"></param>
      private void ButtonDataType_Click(object Sender, EventArgs EventArgs)
      {    
         try
         {
            // A new dialog is created for each click; DataTypeDialog_Closed disposes it.
            DataTypeDialog dataTypeDialog = new DataTypeDialog(false, this._module.Info.TaskInfo.Url);
            dataTypeDialog.Closed += new EventHandler(this.DataTypeDialog_Closed);
            dataTypeDialog.ShowMe(this);
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.HandleException(this, "ButtonDataType_Click", eRaised);
         }
      }     

      /// *******************************************************************
      /// Activates when dialog's data changes.
      /// *******************************************************************      
      /// <summary>
      /// Update Result
      /// </summary>
      /// <param name="Sender"></param>
      /// <param name="EventArgs"></param>
      private void UpdateResult_Request(object Sender, EventArgs EventArgs)
      {
         try
         {
            // Wired to the name, parameter and data type text changes and to module selection. For
            // PROC it only keeps the data type controls disabled.
            if(_cbRoutineType.SelectedIndex ==0) //proc
            {
               this._lbDataType.Enabled = false;
               this._tbDataType.Enabled = false;
               this._btDataType.Enabled = false;
            }
         }
         catch(Exception eRaised)
         {
				 ExceptionHelp.GenerateException(this, "UpdateResult_Request", eRaised);
         }
      }
		
		/// <summary>
		/// IsValidName
		/// </summary>
		/// <param name="parentMsg"></param>
		/// <param name="task"></param>
		/// <param name="newRoutineName"></param>
		/// <param name="checkAgainst"></param>
		/// <returns></returns>
		#region IsValidName
		public static bool IsValidName(Control parentMsg, Task task, string newRoutineName, RoutineInfo checkAgainst)
		{
			try
			{
				TpsResourceManager tpsRM;
				// Checks in order: identifier form, reserved word, then existing symbols; the
				// first failure shows a message on parentMsg and returns false.
				string checkName = newRoutineName.Trim();

				ValidIdentifierResult result = Rapid.IsValidIdentifier(checkName);
				if (result != ValidIdentifierResult.Valid)
				{
					// An over-long identifier gets its own message; every other invalid result
					// shares the invalid-name message.
					if(result == ValidIdentifierResult.TooLong)
					{
						tpsRM = new TpsResourceManager();
						GTPUMessageBox.Show(parentMsg, null, String.Format(tpsRM.GetString("VIEWRCO_TXT_ERRROUTNAME_TOOLONG"), checkName),
							tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"),
							MessageBoxIcon.Hand, MessageBoxButtons.OK);
					}
					else // Invalid
					{
						tpsRM = new TpsResourceManager();
						GTPUMessageBox.Show(parentMsg, null, String.Format(tpsRM.GetString("VIEWRCO_TXT_ERRROUTNAMEID"), checkName),
                  tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					}
					return false;
				}

				if (Rapid.IsReservedWord(checkName))
				{
					tpsRM = new TpsResourceManager();
					GTPUMessageBox.Show(parentMsg, null, String.Format(tpsRM.GetString("VIEWRDA_TXT_RESERVEDWORD"),
                 checkName), tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					return false;
				}

				// Searches the task's symbols case-insensitively with the trimmed name as the
				// pattern.
				SymbolInfo[] checkSymbolsArr = task.SearchSymbolsByRegularExpression(new TextPos(0, 0, -1, -1), checkName, 
					SymbolSearchMethod.CaseInsensitive, "", true);
				
				// When editing an existing routine and not copying, keeping its own name is
				// allowed. The part of checkAgainst's Url from the first "RAPID" is compared with
				// the Url of the single match.
				if ((checkAgainst != null) && (!_bIsCopy)) 
				{
					int progIndex = checkAgainst.Url.IndexOf("RAPID");
					string checkAgainstUrl = checkAgainst.Url.Substring(progIndex);
					if(checkSymbolsArr.Length == 1 && checkSymbolsArr[0].Url == checkAgainstUrl)
						return true;
				}

				// Any remaining match is a conflict. With CopyRoutine set, this includes the
				// routine being copied.
				if(checkSymbolsArr.Length > 0)
				{
					tpsRM = new TpsResourceManager();
					GTPUMessageBox.Show(parentMsg, null,String.Format(tpsRM.GetString("VIEWRCO_TXT_ERRNAMEALREADYEXIST"), checkName),
						tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					return false;
				}
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(@"TpsCtrlRoutineDeclaration/TpsCtrlRoutineDeclaration.cs", "IsValidName", e);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(@"TpsCtrlRoutineDeclaration/TpsCtrlRoutineDeclaration.cs", "IsValidName",e);
			}
			// Reached when every check passes, and also after a caught exception.
			return true;
		}
		#endregion

      /// *******************************************************************
      /// Validates the entered name before the key pad closes.
      /// *******************************************************************
      /// <summary>
      /// Alphapad_Closing
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Alphapad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         try
         {   
            // Validates only when the key pad closed with OK. Setting e.Cancel keeps the pad open
            // so the user can correct the name.
            AlphaPad ap = (AlphaPad)sender;            
            if(ap.DialogResult ==  DialogResult.OK)
            {
               //check result and if it isnt valid then set flag for cancel
               using(Task objNewEditTask = new Task(SelectedTaskInfo))
               {
               // The temporary Task is disposed by the using block once the check is done; the
               // error message uses the pad as its parent.
               e.Cancel = !IsValidName(ap, objNewEditTask, ap.SelectedText.Trim(), _routineInfo);
            }
         }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "Alphapad_Closing", eRaised);
         }
      }

      /// *******************************************************************
      /// Updates the routine name returned by the key pad.
      /// *******************************************************************      
      /// <summary>
      /// Alphapad_Closed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Alphapad_Closed(object sender, EventArgs e)
      {    
         AlphaPad ap = null;
         try
         {
            ap = sender as AlphaPad;
            if(ap.DialogResult ==  DialogResult.OK)
            {
               // The untrimmed text is copied; the TextChanged event of _tbName then runs
               // UpdateResult_Request.
               _tbName.Text        = ap.SelectedText;
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "Alphapad_Closed", eRaised);
         }
         finally
         {
            // The pad is disposed whatever the result, so each name edit uses a fresh AlphaPad.
            if (ap != null) ap.Dispose();
            ap = null;
         }
      }

      /// *******************************************************************
      /// Updates call parameter list.
      /// *******************************************************************      
      /// <summary>
      /// argDialog_Closed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void argDialog_Closed(object sender, EventArgs e)
      {
         try
         {
            // Only an OK result replaces the parameter list and re-renders its text; otherwise the
            // previous list stays.
            if (  this._argDialog.DialogResult == DialogResult.OK  )
            {
               _argNumberInfos = _argDialog.ArgumentNumberInfos;
            CreateParameterText(_argNumberInfos);
         }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "argDialog_Closed", eRaised);
         }
      }

      /// *******************************************************************
      /// Fills _tbParameter textbox with the content takes from given 
      /// numberInfo's argument informations.
      /// *******************************************************************      
      /// <summary>
      /// CreateParameterText
      /// </summary>
      /// <param name="col"></param>
      private void CreateParameterText(ArgumentNumberInfoCollection col)
      {    
         try
         {
            System.Text.StringBuilder newText = new System.Text.StringBuilder();

            // Joins each entry's Emit() text with "," and no spaces; entries emitting "X" and "Y"
            // give "X,Y".
            for(int i=0; i<col.Count; i++)
            {
               newText.Append(col[i].Emit());

               if(i < col.Count -1)
               {
                  newText.Append(",");
               }
            }

            // An empty list shows the no-parameter resource text, which ComposeRoutineResult turns
            // into empty parentheses.
            if(newText.Length == 0)
            {
               _tbParameter.Text = this._tpsRM.GetString("VIEWRCO_TXT_NOPARAM");
            }
            else
            {  
               _tbParameter.Text = newText.ToString();
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "CreateParameterText", eRaised);
         }
      }

      /// *******************************************************************
      /// Tells which data type is selected and fills _tbDataType
      /// with that type.
      /// *******************************************************************      
      /// <summary>
      /// DataTypeDialog_Closed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void DataTypeDialog_Closed(object sender, EventArgs e)
      {    
         DataTypeDialog dlgDataType = null;   
         try
         {
            dlgDataType = sender as DataTypeDialog;
            // Only an OK result copies the selected type; the dialog is disposed in either case.
            if(dlgDataType.DialogResult == DialogResult.OK)
            {
               _tbDataType.Text = dlgDataType.Type;
            }
         }
         catch(Exception eRaised)
         {
            ExceptionHelp.GenerateException(this, "DataTypeDialog_Closed", eRaised);
         }
         finally
         {
            if (dlgDataType != null) dlgDataType.Dispose();
         }
      }

      #endregion

      #region Properties

      /// *******************************************************************
      /// Creates and returns default routine name
      /// *******************************************************************
      public string DefaultRoutineName
      {
         get
         {
            try
            {
               string availableRoutName = string.Empty;
               bool bNameExists = false;
               // The same pattern gives the search expression "^Routine.*" and each candidate name
               // "Routine1", "Routine2" and so on.
               string nameBase = "Routine{0}";
               string searchRegex = "^" + string.Format(nameBase, ".*");  // "^Routine.*"
               SymbolInfo[] routines = _task.SearchSymbolsByRegularExpression(new TextPos(0, 0, -1, -1), searchRegex, SymbolSearchMethod.CaseInsensitive, string.Empty, true);

               // The lowest free number from 1 to 999 is taken. For example, with Routine1 and
               // Routine2 present, this gives "Routine3". Names are compared without case, as RAPID
               // does. If all 999 names are taken, the result is empty.
               for (int i = 1; i < 1000; i++)
               {
                  availableRoutName = string.Format(nameBase, i);
                  bNameExists = false;

                  foreach (SymbolInfo si in routines)
                  {
                     if (string.Equals(si.Name, availableRoutName, StringComparison.OrdinalIgnoreCase))
                     {
                        bNameExists = true;
                        break;
                     }
                  }
                  if ( !bNameExists )
                     break;
               }

               if (bNameExists) availableRoutName = "";

               return availableRoutName;
            }
            catch (GeneralException e)
            {
               ExceptionHelp.ReThrowException(this, "get_DefaultRoutineName", e);
            }
            catch (Exception e)
            {
               ExceptionHelp.GenerateException(this, "get_DefaultRoutineName", e);
            }
            return string.Empty;
         }
      }
      #endregion

      #region Validators
      /// *******************************************************************
      /// Check for valid routine definition
      /// 
      /// parameter _name = routine.Name is not empty
      /// 
      /// return true; if routine has been defined without errors
      /// *******************************************************************
      /// <summary>
      /// IsValidDefinition
      /// </summary>
      /// <returns></returns>
      protected bool IsValidDefinition()
      {
         try
         {
            // Only the routine name is validated, using a temporary Task built from the selected
            // task and disposed afterwards; an exception also yields false.
            string proposedName = this._tbName.Text.Trim();
				using(Task objNewEditTask = new Task(this.SelectedTaskInfo))
				{
					if ( !IsValidName(this, objNewEditTask, proposedName, _routineInfo) )
					{
						return false;
					}
				}
            return true;
         }
         catch (Exception eRaised)
         {
            ExceptionHelp.GenerateException(this,"IsValidDefinition", eRaised);
         }

         return false;
      }
      #endregion
   }
}
