/*
 * Moves a RAPID routine to another module or task by cutting its text from the source module and
 * pasting it into the chosen target module. ActionItem_Click copies the routine into the
 * CopyPasteManager under a copy ID, deletes it from the source, then calls PasteRoutine, which
 * uses InsertPosition to resolve the target module and where to paste. If the paste fails, the
 * same copy ID is pasted back into the source module, either right away or after the user cancels
 * the conflict message in OnExecConflict. When neither task nor module changes, nothing is moved.
 */
using System;
using System.Windows.Forms;
using System.Text;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Reuses the copy-routine dialog with every field locked except the task and module selectors,
	/// since a move keeps the routine's name and signature.
	/// </summary>
	public class TpsCtrlMoveRoutine:TpsCtrlCopyRoutine
	{
		/// <summary>
		/// The same combo box as the base class's _cbModule, exposed read-only through
		/// ModuleComboBox.
		/// </summary>
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox _moduleComboBox;

		public DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox ModuleComboBox
		{
			get
			{
				return this._moduleComboBox;
			}
		}

		public TpsCtrlMoveRoutine()
		{
			try
			{
				// The move caption replaces the copy caption, and _bIsMoveOp tells the base class
				// this dialog moves rather than copies.
				this.CaptionText = base._tpsRM.GetString("VIEWRCO_TXT_MOVEROUTINEHEAD");
				base.Name = "MoveRtn";
				base._bIsMoveOp = true;
				this.InitializeComponent();
				// Placeholder name until Init fills in the real routine name.
				base._tbName.Text = "N/A";
				this._moduleComboBox = base._cbModule;
			}
			catch (GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlMoveRoutine", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlMoveRoutine", exception);
			}
		}

		/// <summary>
		/// Disables the name, type, parameter, data type and option fields with their labels;
		/// _cbTask and _cbModule stay enabled as the only inputs.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				base._tbName.Enabled = false;
				base._btName.Enabled = false;
				base._cbRoutineType.Enabled = false;
				base._tbParameter.Enabled = false;
				base._btParameters.Enabled = false;
				base._tbDataType.Enabled = false;
				base._btDataType.Enabled = false;
				base._cbLocalDeclaration.Enabled = false;
				base._cbError.Enabled = false;
				base._cbUndo.Enabled = false;
				base._cbBackward.Enabled = false;
				base._lbName.Enabled = false;
				base._lbType.Enabled = false;
				base._lbParameters.Enabled = false;
				base._lbDataType.Enabled = false;
				base._lbLocalDeclaration.Enabled = false;
				base._lbError.Enabled = false;
				base._lbUndo.Enabled = false;
				base._lbBackward.Enabled = false;
			}
			catch (GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "InitializeComponent", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", exception);
			}
		}

		/// <summary>
		/// Finds the module named in _cbModule, searching the task named in _cbTask when that
		/// differs from the current task. If a different module is found, insertPos becomes the
		/// position GetObjectListExt reports for its AllData list. Otherwise insertPos stays the
		/// routine's own text position and writeMod wraps the current module.
		/// </summary>
		private void InsertPosition(out Module writeMod, out TextPos insertPos)
		{
			insertPos = base._routine.TextPos;
			writeMod = null;
			try
			{
                // Target task differs, so the controller's tasks are searched by name for the
                // selected module.
                if (base._cbTask.Text.ToString() != base._task.Info.Name)
                {
                    using (Rapid rapid = new Rapid())
                    {
                        TaskInfo[] taskInfos = rapid.Tasks;
                        foreach (TaskInfo taskInfo in taskInfos)
                        {
                            if (taskInfo.Name == base._cbTask.Text.ToString())
                            {
                                using (Task task = new Task(taskInfo))
                                {
                                    foreach (ModuleInfo moduleInfo in task.Modules)
                                    {
                                        if (moduleInfo.Name == base._cbModule.Text.ToString())
                                        {
                                            writeMod = new Module(moduleInfo);
                                            break;
                                        }
                                    }
                                    // Stops after the first task whose name matches, whether or
                                    // not the module was found in it.
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (base._cbModule.Text.ToString() != base._module.Info.Name)
                {
                    foreach (ModuleInfo moduleInfo in base._task.Modules)
                    {
                        if (moduleInfo.Name == base._cbModule.Text.ToString())
                        {
                            writeMod = new Module(moduleInfo);
                            break;
                        }
                    }
                }
                if (writeMod != null)
                {
                    writeMod.GetObjectListExt(writeMod.Info.Url, RobObjectListType.AllData, out insertPos);
                }
                else
                {
                    // No other module matched, so a new Module wrapper over the source module is
                    // returned. PasteRoutine disposes it afterwards.
                    writeMod = new Module(base._module.Info);
                }
			}
			catch (GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "InsertPosition", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "InsertPosition", exception);
			}
		}

		/// <summary>
		/// Pastes the buffered routine at the InsertPosition target and adds a newline there. It
		/// returns false only when the paste is paused on the conflict question, and true after a
		/// paste or after the error paths that do not throw.
		/// </summary>
		private bool PasteRoutine(object copyID, QueryMode qMode)
		{
			Module module = null;
			bool result;
			try
			{
                TextPos textPosition = TextPos.Empty;
				InsertPosition(out module, out textPosition);
                ReplaceMode replaceMode = ReplaceMode.RespectLockedModifiers|ReplaceMode.UpdateTextPos;
                
				CopyPasteManager.Paste(module, textPosition, replaceMode, qMode, copyID);
                // For a single-row position, the newline is written with ReplaceMode.Default
                // instead of the paste's flags.
                if (textPosition.StartRow == textPosition.EndRow)
                {
                    replaceMode = ReplaceMode.Default;
                }
                module.SetText(textPosition, "\n", replaceMode);
			}
			catch (GeneralException generalException)
			{
				// For this HResult the paste is deferred to the user. OK retries with
				// QueryMode.Forced through OnExecConflict, and Cancel restores the routine there.
				if (generalException.HResult == -1073442805)
				{
					GTPUMessageBox.Show(this, 
                        new MessageBoxEventHandler(this.OnExecConflict), 
                            base._tpsRM.GetString("RAPIDEDIT_TXT_PPWILLBELOST"),
							base._tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), 
                        MessageBoxIcon.Exclamation, 
                        MessageBoxButtons.OKCancel, 
                            copyID);
					ExceptionHelp.TraceHandledSystemExceptions(this, "PasteRoutine", generalException);
					result = false;
					return result;
				}
				// Any other failure puts the cut routine back into the source module before it is
				// reported, so the routine is not lost.
				TextPos sourcePos = TextPos.Empty;
				this._module.GetObjectListExt(this._module.Info.Url, RobObjectListType.AllData, out sourcePos);
				CopyPasteManager.Paste(this._module, sourcePos, ReplaceMode.RespectLockedModifiers|ReplaceMode.UpdateTextPos, QueryMode.Forced, copyID);
				ExceptionHelp.ReThrowException(this, "PasteRoutine", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "PasteRoutine", exception);
			}
            finally
            {
                // Disposes the target wrapper on every path, including the early return above.
                if (module != null)
                {
                    module.Dispose();
                    module = null;
                }
            }
			result = true;
			return result;
		}

		/// <summary>
		/// Retries the paste with QueryMode.Forced and closes the dialog on success. On failure it
		/// shows the routine-change error before passing the exception on.
		/// </summary>
		private void ForceOnContextConflict(object copyID)
		{
			try
			{
				this.PasteRoutine(copyID, QueryMode.Forced);
				base.DialogResult = DialogResult.OK;
				base.CloseMe();
			}
			catch (GeneralException generalException)
			{
				GTPUMessageBox.Show(this, null, string.Format(base._tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), base._tbName.Text), base._tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
				ExceptionHelp.ReThrowException(this, "ForceOnContextConflict", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "ForceOnContextConflict", exception);
			}
		}

		/// <summary>
		/// Handles the conflict message box, whose State carries the copy ID passed by
		/// PasteRoutine.
		/// </summary>
		private void OnExecConflict(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs e)
		{
			try
			{
				if (e.State == null)
				{
					throw new ArgumentNullException(" A CopyID must be provided in the MessageBoxEventArgs.State property! ");
				}
				object state = e.State;
				if (e.DialogResult == DialogResult.OK)
				{
					this.ForceOnContextConflict(state);
				}
				else
				{
					// On Cancel the routine is restored only if no routine with its name is left
					// in the source module, so it is not pasted in twice.
					bool flag = true;
					foreach (RoutineInfo info in this._module.Routines)
					{
						if (info.Name == this._routine.Name)
						{
							flag = false;
							break;
						}
					}
					if (flag)
					{
						TextPos empty = TextPos.Empty;
						this._module.GetObjectListExt(this._module.Info.Url, RobObjectListType.AllData, out empty);
						CopyPasteManager.Paste(this._module, empty, ReplaceMode.RespectLockedModifiers|ReplaceMode.UpdateTextPos, QueryMode.Forced, state);
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "OnExecConflict", exception);
			}
		}

		/// <summary>
		/// Shows the move-specific size error and closes the dialog through ShowMessageAndClose.
		/// </summary>
		protected override void ShowOutOfMemoryMessage()
		{
			try
			{
				ShowMessageAndClose(
                    this, 
                    base._tpsRM.GetString("VIEWRCO_TXT_MOVE_ERR_TOBIGROUT"), 
                    base._tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE")
                    );
			}
			catch (GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "ShowOutOfMemoryMessage", generalException);
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "ShowOutOfMemoryMessage", exception);
			}
		}

		public override void Init(RoutineInfo routineInfo, DRAVEVIO.Robotics.Dcl.Rapid.Module module)
		{
			try
			{
				base.Init(routineInfo, module);
				// The locked name box shows the name of the routine being moved.
				base._tbName.Text = base._routineInfo.Name;
			}
			catch (GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "Init", generalException);
			}
			catch (OutOfMemoryException exception)
			{
				ExceptionHelp.HandleException(this, "Init", exception);
				// Out of memory during Init shows the size error, which also closes the dialog.
				this.ShowOutOfMemoryMessage();
			}
			catch (Exception exception)
			{
				ExceptionHelp.GenerateException(this, "Init", exception);
			}
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Moves only when the task or module selection differs from the routine's current
				// location.
				if (base._cbTask.Text.ToString() != base._task.Info.Name || base._cbModule.Text.ToString() != base._module.Info.Name)
				{
					// The range that is cut differs from the copied range textPos2 only in its end
					// column. Both start at column 1 of the routine's first row.
					TextPos textPos = new TextPos(base._routine.TextPos.ModuleInfo, base._routine.TextPos.StartRow, 1, base._routine.TextPos.EndRow, -1);
					TextPos textPos2 = new TextPos(base._routine.TextPos.ModuleInfo, base._routine.TextPos.StartRow, 1, base._routine.TextPos.EndRow, base._routine.TextPos.EndColumn);
					object copyID = CopyPasteManager.Copy(base._module, textPos2, this);
					// The routine is cut before it is pasted. If the paste fails, PasteRoutine puts it
					// back from the CopyPasteManager buffer under copyID, or OnExecConflict does on
					// Cancel after the program-pointer question.
					base._module.SetText(textPos, string.Empty, ReplaceMode.Default, QueryMode.QueryNever);
					// QueryMode.QueryNever on the first attempt lets the conflict case surface as
					// the exception PasteRoutine turns into a message box. The dialog stays open
					// in that case.
					bool flag = this.PasteRoutine(copyID, QueryMode.QueryNever);
					if (flag)
					{
						base.DialogResult = DialogResult.OK;
						base.CloseMe();
					}
				}
				else if (base._cbModule.Text.ToString() == base._module.Info.Name && base._cbTask.Text.ToString() == base._task.Info.Name && base._tbName.Text.ToString() == base._routine.RoutineInfo.Name)
				{
					GTPUMessageBox.Show(this,
                        new MessageBoxEventHandler(this._closeMessageBox), 
                            base._tpsRM.GetString("VIEWPROD_TXT_WARNRESETPP1"), 
                            base._tpsRM.GetString("COMMON_TXT_WARNING"), 
                        MessageBoxIcon.Exclamation, 
                        MessageBoxButtons.YesNo, 
                        new object[0]
                        );
				}
				else
				{
					// Any other case ends with OK and no text edit.
					base.DialogResult = DialogResult.OK;
					base.CloseMe();
				}
			}
			catch (GeneralException generalException)
			{
				// This HResult is treated as the routine being too large and gets the same size
				// message as OutOfMemoryException.
				if (generalException.HResult == -1073445865)
				{
					this.ShowOutOfMemoryMessage();
				}
				ExceptionHelp.HandleException(this, "ActionItem_Click", generalException);
			}
			catch (OutOfMemoryException exception)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", exception);
				this.ShowOutOfMemoryMessage();
			}
			catch (Exception exception2)
			{
				GTPUMessageBox.Show(this, null, string.Format(base._tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), base._tbName.Text), base._tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
				ExceptionHelp.HandleException(this, "ActionItem_Click", exception2);
			}
		}

		/// <summary>
		/// Yes closes the dialog without setting DialogResult, and any other answer shows the
		/// dialog again for a new selection.
		/// </summary>
		private void _closeMessageBox(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs e)
		{
			if (e.DialogResult == DialogResult.Yes)
			{
				base.CloseMe();
				return;
			}
			this.Show();
		}

		/// <summary>
		/// Public entry point that runs the same move logic as the action item.
		/// </summary>
		public void ActItem(object sender, EventArgs e)
		{
			this.ActionItem_Click(sender, e);
		}
	}
}
