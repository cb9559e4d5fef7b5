/*
 * Creates a new routine in a module of the current task. Init supplies the module;
 * ActiveRapidScope then runs the base scope setup and fills in the default values, and
 * ShowFunction can preset the type fields. On the action click, the target module is resolved from
 * the module combo. AddRoutineEx then builds the routine text and inserts it after the module's
 * declaration list, and the dialog closes with OK. If the controller reports that the program
 * pointer will be lost, a question box is shown, and its OK handler repeats the insert with force
 * set.
 */
using System;
using System.Resources;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Create a new routine
	/// </summary>
	public class TpsCtrlAddRoutine: TpsCtrlRoutineDeclaration {
		
		public TpsCtrlAddRoutine():base() {
			try
			{
				CaptionText =  _tpsRM.GetString("VIEWRCO_TXT_NEWROUTINE");
				_bAddNewRoutine = true;																																		
				Name = "AddRtn";
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"TpsCtrlAddRoutine", TheException); }			 
		} 

		/// <summary>
		/// Presets the form: the name becomes Function1, index 1 of the routine type combo is
		/// selected, and the data type box gets dataType.
		/// </summary>
		public void ShowFunction(string dataType){
			try
			{
				_tbName.Text = "Function1";
				_cbRoutineType.SelectedIndex = 1;
				_tbDataType.Text = dataType;
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"ShowFunction", TheException); }
		}

		/// <summary>
		/// Only stores the target module. It must run before ActiveRapidScope, because
		/// SetDefaultValues and ActionItem_Click read _module.Info.Name.
		/// </summary>
		public void Init(Module module) {
			try
			{
				_module = module;
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"Init", TheException); }
		}

		
		/// <summary>
		/// routineInfo is ignored; only the module is kept through Init(Module).
		/// </summary>
		public override void Init(RoutineInfo routineInfo, Module module) {
			try
			{
				Init(module);
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"Init", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"Init", TheException); }			
		}
		
		public override void ActiveRapidScope(Task task, ModuleInfo moduleInfo
			, RoutineInfo routineInfo) 
		{
			try
			{
				base.ActiveRapidScope(task,moduleInfo,routineInfo);
				// The defaults are written after the base call, so these are the values the
				// controls show once the scope is set.
				SetDefaultValues();																																		 
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"ActiveRapidScope", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"ActiveRapidScope", TheException); }	
		}
		
		protected override void ActionItem_Click(object sender, EventArgs e) {
			// canContain starts as the dialog's module and is replaced only when the combo names
			// another module of _task. Only that replacement is owned here, and it is disposed in
			// finally.
			Module canContain = _module;
			bool disposeCanContain = false;
			try
			{
				if(!IsValidDefinition()) {
					return;
				}
		
				// Example: with _module named MainModule and the combo showing Tools, the loop
				// wraps the ModuleInfo named Tools. If no module matches, the insert still goes to
				// _module.
				if(_cbModule.Text.ToString() != _module.Info.Name) {				
					foreach(ModuleInfo moduleInfo in _task.Modules) {
						if (moduleInfo.Name == _cbModule.Text.ToString()) {
							canContain = new Module(moduleInfo);
							disposeCanContain = true;
							break;
						}
					}
				}
				AddRoutineEx(canContain, false);
				DialogResult = DialogResult.OK;
				CloseMe();				
			}
			catch(GeneralException TheException) {
                // The controller's return code arrives as the exception's HResult. Only
                // MsgBoxingOverwrite leads to the confirmation question.
                ReturnCodeRobAPI LastError = (ReturnCodeRobAPI)TheException.HResult;
                if (LastError == ReturnCodeRobAPI.MsgBoxingOverwrite)
				{
					// The picked module travels as the box's state, so the retry after confirmation
					// writes into the module that the first attempt aimed at.
					GTPUMessageBox.Show(this,new MessageBoxEventHandler(this.MessageBoxEventHandlerC004900B),  _tpsRM.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, canContain.Info); 
				}
				else
				{
					// Any other controller error is reported as a routine name error that quotes
					// the trimmed name.
					GTPUMessageBox.Show(this,null,string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRROUTNAME"),_tbName.Text.Trim()), _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);										
				}
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"ActionItem_Click", TheException); }
			finally {
				// A replacement module is disposed here even when the question box was shown. The
				// retry handler opens its own Module from the ModuleInfo passed as state.
				if(disposeCanContain && canContain != null) {
					canContain.Dispose();
				}
			}
		}

		/// <summary>
		/// Runs when the user answers the "program pointer will be lost" question. Only OK retries
		/// the insert into the module given as the box's state, with force set. Cancel leaves the
		/// dialog open.
		/// </summary>
		protected void MessageBoxEventHandlerC004900B(object sender, MessageBoxEventArgs MessageBoxEventArgs) {
			try
			{
				if(MessageBoxEventArgs.DialogResult == DialogResult.OK) {
					// The Module built from the state is disposed as soon as the forced insert
					// returns.
					using(Module canContain = new Module((ModuleInfo)MessageBoxEventArgs.State)) { AddRoutineEx(canContain, true); }
					DialogResult = DialogResult.OK;
					CloseMe();							
				}
			}
			catch(GeneralException TheException) {
				GTPUMessageBox.Show(this,null,string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRROUTNAME"),_tbName.Text.Trim()), _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);													
				ExceptionHelp.HandleException(this, "MessageBoxEventHandlerC004900B", TheException);
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"MessageBoxEventHandlerC004900B", TheException); }
		}

		#region Local functions
		/// <summary>
		/// _cbModule starts with _module's name, so ActionItem_Click keeps _module unless the user
		/// picks another module.
		/// </summary>
		private void SetDefaultValues() {
			try
			{
                string defaultName = DefaultRoutineName;
				_tbName.Text = defaultName;
				_tbParameter.Text =  _tpsRM.GetString("VIEWRCO_TXT_NOPARAM");
				_cbModule.Text = _module.Info.Name;
				_tbDataType.Text = "num";
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"SetDefaultValues", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"SetDefaultValues", TheException); }
		}
		
		/// <summary>
		/// Returns the run of spaces and tabs at the start of sToCheck, making one recursive call
		/// per character. Example: two spaces, a tab, then MODULE M yields two spaces and a tab. An
		/// empty string, or one that starts with other text, yields an empty string.
		/// </summary>
		private string GetLeadingTabs(string sToCheck) {
			if (sToCheck.Length < 1) return string.Empty;
			char toMatch = sToCheck[0];
			if (toMatch.ToString() == " ") {
				return " " + GetLeadingTabs(sToCheck.Substring(1,sToCheck.Length-1));
			}
			else if(sToCheck[0].ToString() == "\t") {
				return "\t" + GetLeadingTabs(sToCheck.Substring(1,sToCheck.Length-1));
			}
			return string.Empty;
		}
		
		/// <summary>
		/// The module's declaration row gives the indentation, and every line of the composed
		/// routine is placed one tab deeper than that row. force selects QueryMode.eQuery instead
		/// of eStandard; the retry after confirmation passes true.
		/// </summary>
		private void AddRoutineEx(Module mod, bool force) {
			try
			{
				
				string sLeadingTabs = string.Empty;
				string TAB = "\t";
				string TAB2TAB = "\t";
				try {
					DRAVEVIO.Robotics.Dcl.Rapid.TextPos varTextPosStart = new DRAVEVIO.Robotics.Dcl.Rapid.TextPos();
					DRAVEVIO.Robotics.Dcl.Rapid.TextPos varTextPosEnd = new DRAVEVIO.Robotics.Dcl.Rapid.TextPos();
					string sModuleDeclaration = string.Empty;
			
					// The symbol path is the module's domain path plus its name, so the
					// declaration found is the module's own. Only its start row is read back to
					// measure its indentation.
					string domPathMod = string.Format("{0}/{1}", mod.Info.DomainPath, mod.Name);
					mod.GetSymbolDeclaration(domPathMod, out varTextPosStart, out varTextPosEnd);
		
					sModuleDeclaration = mod.GetText(varTextPosStart.StartRow, varTextPosStart.StartRow);
					sLeadingTabs = GetLeadingTabs(sModuleDeclaration);
				}
				catch(GeneralException TheException) {
					sLeadingTabs = string.Empty;
					ExceptionHelp.ReThrowException(this,"AddRoutineEx", TheException);
				}
				catch (Exception TheException) {
					sLeadingTabs = string.Empty;
					ExceptionHelp.GenerateException(this,"AddRoutineEx", TheException);
				}
				
				DRAVEVIO.Robotics.Dcl.Rapid.TextPos tp;					
				// tp is filled for the eMODULEDECL list and serves as the anchor for the
				// eInsertAfter write below.
				mod.GetObjectListExt(mod.Info.Url,RobObjectListType.eMODULEDECL,out tp);
				
				string sBackwardMaskText = string.Empty;
				if(_cbBackward.Checked) {
					// Each checked handler adds a two-line stub. Example for Backward: a tab,
					// BACKWARD and a newline, then two tabs, <SMT> and a newline.
					sBackwardMaskText = string.Format("{0}{1}{2}{3}", TAB2TAB,"BACKWARD\n",TAB2TAB+TAB,"<SMT>\n");
				}
				string sErrorMaskText = string.Empty;
				if(_cbError.Checked) {
					sErrorMaskText = string.Format("{0}{1}{2}{3}", TAB2TAB,"ERROR\n",TAB2TAB+TAB,"<SMT>\n");
				}
				string sUndoMaskText = string.Empty;
				if(_cbUndo.Checked) {
					sUndoMaskText = string.Format("{0}{1}{2}{3}", TAB2TAB,"UNDO\n",TAB2TAB+TAB,"<SMT>\n");						
				}
				
				// The local declaration part is a single tab-indented <SMT> placeholder line.
				string sEmplyLocalDecText = string.Format("{0}{1}", TAB2TAB, "<SMT>\n");
				_routineDeclaraion = ComposeRoutineResult(sEmplyLocalDecText, sBackwardMaskText, sErrorMaskText, sUndoMaskText, string.Empty);
				
				// Example: with a leading indentation of two spaces and composed text A, newline,
				// B, the result is newline, two spaces, tab, A, newline, two spaces, tab, B. The
				// leading newline separates the routine from the text at tp.
				string sTmpText = _routineDeclaraion.Replace("\n","\n" + sLeadingTabs + TAB);				
				sTmpText = string.Format("\n{0}{1}{2}", sLeadingTabs, TAB, sTmpText);

				QueryMode qm = QueryMode.eStandard;
				if(force) {
					qm = QueryMode.eQuery;
				}
				
				mod.SetText(tp, sTmpText, DRAVEVIO.Robotics.Dcl.Rapid.ReplaceMode.eInsertAfter, qm);
			}
			catch(GeneralException TheException) {
				ExceptionHelp.ReThrowException(this,"AddRoutineEx", TheException);																				
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"AddRoutineEx", TheException); }
		}

		/// <summary>
		/// Prefixes every line of RapidText with spaces blanks and keeps the newlines; a final line
		/// without a newline is caught by the i == Length - 1 test. Example: with spaces 2 and ab,
		/// newline, cd, at i 2 it appends two blanks and ab plus the newline and start becomes 3;
		/// at i 4 it appends two blanks and cd. An empty text gives an empty string.
		/// </summary>
		protected string Indent(int spaces, string RapidText) {
			try {
				string TmpString = new System.String(' ', spaces);
				System.Text.StringBuilder TmpStringBuilder = new System.Text.StringBuilder();
				int i, start;
				for(i = 0, start= 0; i<RapidText.Length; i++) {
					if(RapidText[i] == '\n' || i==RapidText.Length-1) {
						TmpStringBuilder.Append(TmpString);
						TmpStringBuilder.Append(RapidText, start, i-start+1);
						start = i+1;
					}
				}
				return TmpStringBuilder.ToString();
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this, "Indent", TheException); return string.Empty;}
		}			
		#endregion		
	}
}
