/*
 * Rewrites the declaration of an existing routine while its name stays fixed. Init disables the
 * name controls and lets the base load the routine. On the action click, the routine text is
 * composed again with the chosen handler sections and written over the routine's text range in
 * _module. The composed text is kept in _routineDeclaraion, so when the controller asks to confirm
 * losing the program pointer, the OK handler writes the same text with QueryMode.eQuery.
 * Out-of-memory failures, whether reported as a controller code or as System.OutOfMemoryException,
 * show a message and close the dialog.
 */
using System;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Change a routine
	/// </summary>
	public class TpsCtrlChangeDeclaration: TpsCtrlRoutineDeclaration {
		#region General
		public TpsCtrlChangeDeclaration() :base() {
			try
			{
				CaptionText =  _tpsRM.GetString("VIEWRCO_TXT_CHANGEDECLARATION");																																
				Name = "AddRtnChgDec";
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"TpsCtrlChangeDeclaration", TheException); }
		}
		
		public override void Init(RoutineInfo routineInfo, Module module) {
			try
			{
				// The name is shown but cannot be edited, and CopyRoutine is cleared before the
				// base loads routineInfo.
				CopyRoutine = false;
				_btName.Enabled = false;
				_tbName.Enabled = false;
				base.Init(routineInfo,module);						
			}
			catch (GeneralException TheException) { 
				// An OutOfMemory code from the controller is handled like the runtime's
				// out-of-memory exception below; other controller errors go on to
				// ReThrowException.
				ReturnCodeRobAPI ErrorCode = (ReturnCodeRobAPI)TheException.HResult;
				
				if(ErrorCode == ReturnCodeRobAPI.OutOfMemory)
				{
					_showOutOfMemMessage();
				}
				else
				{
					ExceptionHelp.ReThrowException(this,"Init", TheException); 
				}
			}
			catch(System.OutOfMemoryException TheException) {
				ExceptionHelp.HandleException(this,"Init", TheException);
				_showOutOfMemMessage();				
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"Init", TheException); }
		}
		#endregion
		#region UI
		protected override void ActionItem_Click(object sender, EventArgs e) {
			// The name is read before the try so that the error message can quote it whichever
			// later step fails.
			string sRoutineName = _tbName.Text;
			try
			{
				if(!IsValidDefinition()) {
					return;
				}
		
				TextPos tp = _routine.TextPos;				
				string strBackward = string.Empty;				
				if(_cbBackward.Checked) {
					// An existing handler body is kept as stored; only a handler without stored
					// text gets a stub. Example: with _stIndent of two spaces, the stub is three
					// spaces and BACKWARD, then four spaces and <SMT>, each line ending in a
					// newline. Error and Undo follow the same pattern.
					if(_stBackwardHandlerText == string.Empty) {
						strBackward = string.Format("{0} BACKWARD\n{1}  <SMT>\n",_stIndent, _stIndent);					
					}
					else {
						strBackward = _stBackwardHandlerText;
					}					
				}
				string strError = string.Empty;
				if(_cbError.Checked) {
					if(_stErrorHandlerText == string.Empty) {
						strError = string.Format("{0} ERROR\n{1}  <SMT>\n",_stIndent, _stIndent);					
					}
					else {
						strError = _stErrorHandlerText;
					}					
				}
				
				string strUndo = string.Empty;
				if(_cbUndo.Checked) {
					if(_stUndoHandlerText == string.Empty) {
						strUndo = string.Format("{0} UNDO\n{1}  <SMT>\n",_stIndent, _stIndent);					
					}
					else {
						strUndo = _stUndoHandlerText;
					}					
				}
				
				
				// The result replaces the routine's current text range at tp through
				// eReplaceIfOverlap.
				_routineDeclaraion = ComposeRoutineResult(_routineText, strBackward, strError, strUndo, _stIndent);
                _module.SetText(tp, _routineDeclaraion, ReplaceMode.eReplaceIfOverlap);
				
				DialogResult = DialogResult.OK;	
				CloseMe();			
			}
			catch(GeneralException TheException) {
				ReturnCodeRobAPI ErrorCode = (ReturnCodeRobAPI)TheException.HResult;				
				
				if(ErrorCode == ReturnCodeRobAPI.OutOfMemory)
				{
					_showOutOfMemMessage();
				}
				else if(ErrorCode == ReturnCodeRobAPI.MsgBoxingOverwrite)
				{
					GTPUMessageBox.Show(this,new MessageBoxEventHandler(this.MessageBoxEventHandlerC004900B),  _tpsRM.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel); 
				}
				else
				{

					GTPUMessageBox.Show(this,null,string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"),sRoutineName), _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), MessageBoxIcon.Hand, MessageBoxButtons.OK);					
				}
			}
			catch(System.OutOfMemoryException TheException) {
				ExceptionHelp.HandleException(this, "ActionItem_Click", TheException); 
				_showOutOfMemMessage();
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"ActionItem_Click", TheException); }
		}
		/// <summary>
		/// Shows the message that the routine is too big, then closes the dialog through
		/// ShowMessageAndClose.
		/// </summary>
		private void _showOutOfMemMessage() {
			try
			{
				ShowMessageAndClose(this, _tpsRM.GetString("VIEWRCO_TXT_CHDECL_ERR_TOBIGROUT"), _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"));
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"_showOutOfMemMessage", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"_showOutOfMemMessage", TheException); }
		}
		protected void MessageBoxEventHandlerC004900B(object sender, MessageBoxEventArgs MessageBoxEventArgs) {
			var sDummyRoutineName = _tbName.Text;
			try
			{
				if(MessageBoxEventArgs.DialogResult == DialogResult.OK) {
				
					TextPos tp = _routine.TextPos;
					// Repeats the write of the declaration composed in ActionItem_Click at the
					// routine's text position, now with QueryMode.eQuery.
					_module.SetText(tp, _routineDeclaraion, ReplaceMode.eReplaceIfOverlap, QueryMode.eQuery);
				
					DialogResult = DialogResult.OK;	
					CloseMe();							
				}
			}
			catch(GeneralException TheException) {
				// The error text names the routine as typed in the dialog, as the first attempt does.
				GTPUMessageBox.Show(this,null,string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"),sDummyRoutineName), _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), MessageBoxIcon.Hand, MessageBoxButtons.OK);					
				ExceptionHelp.HandleException(this,"MessageBoxEventHandlerC004900B", TheException);
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"MessageBoxEventHandlerC004900B", TheException); }
		}
		#endregion
	}
}
