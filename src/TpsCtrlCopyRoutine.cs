/*
 * Runs a dialog that copies an existing Rapid routine under a new name, either into its own module
 * or into a module picked by task and module name. Init proposes a free default name, and the copy
 * button calls ComposeAndWriteCopy. That method gets the target module and position from
 * InsertPosition and writes an empty declaration skeleton. It then pastes the source's data
 * declarations, statements and the chosen BACKWARD, ERROR and UNDO parts into the skeleton,
 * re-reading positions after each paste. If a part fails, the new routine is deleted by
 * _tryRollBack. The static TpsCtrlRoutineDeclaration.CopyRoutine flag is raised in the constructor
 * and lowered on cancel or after a copy attempt.
 */
using System;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// User control for managing routine copy.
    /// </summary>
    public class TpsCtrlCopyRoutine : TpsCtrlRoutDeclEx
    {
        /// <summary>
        /// When true, Dispose with disposing set also disposes _module. It starts false, so by
        /// default Dispose leaves _module undisposed.
        /// </summary>
        private bool _disposeModule = false;

        /// <summary>
        /// Constructs a TpsCtrlCopyRoutine object.
        /// </summary>
        public TpsCtrlCopyRoutine()
        {
            // CopyRoutine is static on TpsCtrlRoutineDeclaration, so it is shared beyond this
            // instance. In this class only CancelItem_Click and ActionItem_Click clear it again.
            try
            {
                //Caption of dialog
                this.CaptionText = _tpsRM.GetString("VIEWRCO_TXT_CREATEROUTCOPY");

                //Control what we should warn about
                TpsCtrlRoutineDeclaration.CopyRoutine = true;

                // The routine Id for help file topic identification
                //Set routine name identity of "CpyRtn"
                this.Name = "CpyRtn";
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlCopyRoutine", ex);
            }
        }

        /// <summary>
        /// Take routine type and transform it to a valid type for copy definition.
        /// </summary>
        private SymbolType _copyType
        {
            get
            {
                try
                {
                    // Maps the routine type combo box to the copy's symbol type by position: index
                    // 0 gives a procedure declaration, 1 a function and 2 a trap. Any other index,
                    // including -1 when nothing is selected, gives LocalStandardRoutine.
                    switch (_cbRoutineType.SelectedIndex)
                    {
                        case 0:
                            return SymbolType.LocalProcDecl;
                        case 1:
                            return SymbolType.LocalFunc;
                        case 2:
                            return SymbolType.LocalTrapDecl;
                        default:
                            return SymbolType.LocalStandardRoutine;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "_copyType", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "_copyType", ex);
                }
                // Reached only when a caught exception went to a helper that returned instead of
                // throwing, so the standard routine type is the fallback.
                return SymbolType.LocalStandardRoutine;
            }
        }

        /// <summary>
        /// Default name for a routine copy.
        /// </summary>
        public string DefaultRoutineCopyName
        {
            get
            {
                // Stays empty when _module is null or the search yields no symbols, and the caller
                // then gets an empty name.
                string routName = string.Empty;
                Dcl.Rapid.Rapid rapid = null;
                try
                {
                    // Example: for a source routine named main, the first candidate is mainCopy.
                    string defaultRoutName = _routine.Name + "Copy";
                    SearchPropertiesLimited searchPropertiesLimited;
                    SearchPropertiesLimited.ResetSearchProperties(out searchPropertiesLimited);
                    // All local symbols of the module are fetched once, so the loop below checks
                    // every candidate against the same snapshot instead of searching again each
                    // time.
                    searchPropertiesLimited.Types = SymbolType.Local;
                    searchPropertiesLimited.Method = SymbolSearchMethod.FindAll;
                    if (null != _module)
                    {
                        RobSymbolDynamic[] allModuleSymbols = null;
                        rapid = new Dcl.Rapid.Rapid();
                        try
                        {
                            // Searches by the module's URL, with the two other string arguments
                            // left empty, using the local-symbol, find-all settings prepared
                            // above.
                            allModuleSymbols = rapid.SearchSymbolsAndGetProperties(searchPropertiesLimited, string.Empty, string.Empty,
                                                        _module.Info.Url);
                        }
                        catch (GeneralException generalEx)
                        {
                            ExceptionHelp.ReThrowException(this, "DefaultRoutineCopyName", generalEx);
                        }
                        // count starts at -1 so that the first pass raises it to 0 and tries the
                        // bare name. contains starts true only so that the loop is entered.
                        int count = -1;
                        bool contains = true;
                        if (null != allModuleSymbols)
                        {
                            // Tries candidates until one matches no symbol. Example: with symbols
                            // mainCopy and MAINCOPY1, pass 0 hits mainCopy, pass 1 hits mainCopy1
                            // ignoring case, and pass 2 settles on mainCopy2. An empty symbol
                            // array skips the loop and leaves routName empty.
                            while (contains && (allModuleSymbols.Length > 0))
                            {
                                count++;
                                contains = false;
                                routName = (0 == count ? defaultRoutName : defaultRoutName + count.ToString());
                                foreach (RobSymbolDynamic symbol in allModuleSymbols)
                                {
                                    // The comparison ignores surrounding spaces and letter case,
                                    // so a name that differs only in case still counts as taken.
                                    if (routName.Trim().ToLower().Equals(symbol.Name.Trim().ToLower()))
                                    {
                                        contains = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return routName;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "DefaultRoutineCopyName", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "DefaultRoutineCopyName", ex);
                }
                finally
                {
                    // The Rapid object is disposed on every path, including when the symbol search
                    // throws.
                    if (null != rapid)
                    {
                        rapid.Dispose();
                    }
                    rapid = null;
                }
                // Reached only when a caught exception went to a helper that returned; the caller
                // then gets an empty name.
                return String.Empty;
            }
        }

        /// <summary>
        /// Initializes the object with routine and module information.
        /// </summary>
        /// <param name="routineInfo">Routine information</param>
        /// <param name="module">module for the routine</param>
        public override void Init(RoutineInfo routineInfo, Module module)
        {
            try
            {
                // The module combo box is enabled so the user can choose another target module.
                // InsertPosition reads that choice later.
                _cbModule.Enabled = true;
                base.Init(routineInfo, module);
                // The default name depends on _routine and _module, so it is computed only after
                // base.Init has run.
                _tbName.Text = DefaultRoutineCopyName;
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Init", ex);
            }
            catch (System.OutOfMemoryException ex)
            {
                // Out of memory is handled here and reported to the user through
                // ShowOutOfMemoryMessage instead of being passed on.
                ExceptionHelp.HandleException(this, "Init", ex);
                this.ShowOutOfMemoryMessage();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

        /// <summary>
        /// Checks if a error or undo handler shall be copied.
        /// </summary>
        /// <param name="m">Module</param>
        /// <param name="ri">Routine</param>
        /// <param name="type">List type shall be ErrorHandler or UndoHandler</param>
        /// <returns>True if RobObjectListType exist in routine otherwise false</returns>
        private bool HandlerExist(Module m, RoutineInfo ri, RobObjectListType type)
        {
            // The result stays false when the extent lookup raises a GeneralException, which is
            // only traced.
            bool exist = false;
            try
            {
                TextPos errorExt;
                m.GetObjectListExt(ri.SymbolUrl, type, out errorExt);
                // The handler counts as present when its extent is non-empty in columns, that is,
                // when StartColumn does not exceed EndColumn. Rows are not checked.
                exist = (errorExt.StartColumn <= errorExt.EndColumn);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "HandlerExist", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "HandlerExist", ex);
            }
            return exist;
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // _module is released only for a real dispose and only when _disposeModule is set.
                // base.Dispose runs in both cases.
                if (disposing && _disposeModule)
                {
                    _module.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Handles the event when the "cancel" item is clicked
        /// </summary>
        /// <param name="sender">The object which addressed the event</param>
        /// <param name="e">The event args</param>
        protected override void CancelItem_Click(Object sender, EventArgs e)
        {
            try
            {
                // The shared copy flag is cleared before the base cancel handling runs.
                TpsCtrlRoutineDeclaration.CopyRoutine = false;
                base.CancelItem_Click(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CancelItem_Click", ex);
            }
        } 

        /// <summary>
        /// Handles the event when the "copy" item is clicked
        /// </summary>
        /// <param name="sender">The object which addressed the event</param>
        /// <param name="e">The event args</param>
        protected override void ActionItem_Click(Object sender, EventArgs e)
        {
            try
            {
                // NotSilent is passed through to the writing calls. On a false result the dialog
                // stays open, so the user can change the input or answer a follow-up message box.
                bool successWrite = this.ComposeAndWriteCopy(QueryMode.NotSilent);
                if (successWrite)
                {
                    DialogResult = DialogResult.OK;
                    CloseMe();
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ActionItem_Click", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActionItem_Click", ex);
            }
            finally
            {
                // The flag is cleared whether the copy succeeded, failed or threw, so a later
                // ForceOnContextConflict run happens with the flag already off.
                TpsCtrlRoutineDeclaration.CopyRoutine = false;
            }
        }

        /// <summary>
        /// Used to set insert position for the new routine instance.
        /// </summary>
        /// <param name="writeMod">If a module is selected in a till that module is set otherwise the parent module</param>
        /// <param name="insertPos">Where the instance shall be written</param>
        private void InsertPosition(out Module writeMod, out TextPos insertPos)
        {
            // By default the copy goes to the source routine's own text position. writeMod is
            // always assigned below unless an exception occurs, and the caller owns it and must
            // dispose it.
            insertPos = _routine.TextPos;
            writeMod = null;
            try
            {
                // If the task combo box names a different task, the target module is looked up by
                // name in that task through a new Rapid object.
                if (_cbTask.Text.ToString() != _task.Info.Name)
                {
                    using (Dcl.Rapid.Rapid rapidobj = new Dcl.Rapid.Rapid())
                    {
                        TaskInfo[] taskinfoCol = rapidobj.Tasks;
                        foreach (TaskInfo info in taskinfoCol)
                        {
                            if (info.Name == _cbTask.Text.ToString())
                            {
                                // The Task object is needed only to list its modules. It is
                                // disposed right after the search, whether or not a module
                                // matched.
                                Task task = new Task(info);
                                try
                                {
                                    foreach (ModuleInfo minfo in task.Modules)
                                    {
                                        if (minfo.Name == _cbModule.Text.ToString())
                                        {
                                            writeMod = new Module(minfo);
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    if (task != null)
                                    {
                                        task.Dispose();
                                    }
                                }
                                // Task names are matched exactly, and only the first task with the
                                // selected name is searched.
                                break;
                            }
                        }
                    }
                }
                else if (_cbModule.Text.ToString() != _module.Info.Name)
                {
                    // Same task but another module: the module is found by exact name among the
                    // current task's modules.
                    foreach (ModuleInfo minfo in _task.Modules)
                    {
                        if (minfo.Name == _cbModule.Text.ToString())
                        {
                            writeMod = new Module(minfo);
                            break;
                        }
                    }
                }
                // For a module that was found, insertPos becomes the extent that GetObjectListExt
                // reports for its ModuleMain list instead of the source routine's position.
                if (null != writeMod)
                {
                    writeMod.GetObjectListExt(writeMod.Info.Url, RobObjectListType.ModuleMain, out insertPos);
                }
                else
                {
                    // If no other module matched, including the case of a selected task without a
                    // module of that name, a new Module object for the source module is created.
                    // Because it is distinct from _module, the caller can dispose writeMod without
                    // disposing _module.
                    writeMod = new Module(_module.Info);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "InsertPosition", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InsertPosition", ex);
            }
        }

        /// <summary>
        /// Writes copied instance to program text.
        /// </summary>
        /// <param name="qMode"></param>
        /// <returns>True if instance was copied successfully otherwise false.</returns>
        private bool ComposeAndWriteCopy(QueryMode qMode)
        {
            // success starts true and is cleared by any part whose paste fails for a reason other
            // than out of memory. In that case the whole new routine is rolled back.
            bool success = true;
            // The name is captured at entry for the error messages. RoutineInfo and the rollback
            // read _tbName.Text again later.
            string routineName = _tbName.Text;
            Module writeMod = null;
            try
            {
                // Collects the names of failed parts, one per line, for the final message. An
                // invalid declaration form returns false before anything is written.
                string failedParts = string.Empty;
                //Check that valid declaration form.
                if (!IsValidDefinition())
                {
                    return false;
                }
                TextPos insertPos;
                // Must run before writing, because it fixes both the target module and the
                // position that SetText uses.
                InsertPosition(out writeMod, out insertPos);
                ObjectChildren routChildren = null;
                ObjectChildrenProcDecl procChildren = null;
                // The source counts as a procedure for both standard routines and procedure
                // declarations. Its parts are always read from _module at the source routine's
                // position; isWriteProc below decides the copy's kind separately.
                bool isProc = (_routine.Type == SymbolType.LocalStandardRoutine ||
                               _routine.Type == SymbolType.LocalProcDecl);
                if (isProc)
                {
                    procChildren = (ObjectChildrenProcDecl)_module.GetObjectChildren(_routine.TextPos);
                }
                else
                {
                    routChildren = (ObjectChildren)_module.GetObjectChildren(_routine.TextPos);
                }
                // When the source routine's parts cannot be read the dialog is cancelled and
                // nothing is written.
                if ((null == procChildren) && (null == routChildren))
                {
                    NetTrace.Write(" Could not get declaration of routine to copy!\n");
                    GTPUMessageBox.Show(this, null,
                                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), routineName),
                                                      _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"),
                                                      MessageBoxIcon.Error, MessageBoxButtons.OK);
                    // Cancelling also clears the shared copy flag through CancelItem_Click before
                    // false is returned.
                    this.CancelItem_Click(this, EventArgs.Empty);
                    return false;
                }
                string backStat = string.Empty;
                // A BACKWARD placeholder is added only when the box is checked and the copy is a
                // procedure declaration. Each placeholder is a keyword line at the indent plus one
                // space, followed by a line with <SMT> two spaces past the indent.
                if (_cbBackward.Checked && (_copyType == SymbolType.LocalProcDecl))
                {
                    backStat = string.Format("{0} BACKWARD\n{1}  <SMT>\n", _stIndent, _stIndent);
                }
                string errHandler = string.Empty;
                if (_cbError.Checked)
                {
                    errHandler = string.Format("{0} ERROR\n{1}  <SMT>\n", _stIndent, _stIndent);
                }
                string undoHandler = string.Empty;
                if (_cbUndo.Checked)
                {
                    undoHandler = string.Format("{0} UNDO\n{1}  <SMT>\n", _stIndent, _stIndent);
                }
                // srcHead is the body skeleton. It always holds a statement placeholder, with a
                // <DDN> line in front when the source has data declarations to paste later.
                string srcHead = "<SMT>\n";
                if (isProc)
                {
                    // The data declaration list counts only when it is not Empty and both its rows
                    // and its columns run forward. The same test decides the data-declaration
                    // paste below.
                    if ((TextPos.Empty != procChildren.GetDataDeclarationList()) &&
                        (procChildren.GetDataDeclarationList().StartRow <= procChildren.GetDataDeclarationList().EndRow) &&
                        (procChildren.GetDataDeclarationList().StartColumn <= procChildren.GetDataDeclarationList().EndColumn))
                    {
                        srcHead = "<DDN>\n" + srcHead;
                    }
                }
                else
                {
                    if ((TextPos.Empty != routChildren.GetDataDeclarationList()) &&
                        (routChildren.GetDataDeclarationList().StartRow <= routChildren.GetDataDeclarationList().EndRow) &&
                        (routChildren.GetDataDeclarationList().StartColumn <= routChildren.GetDataDeclarationList().EndColumn))
                    {
                        srcHead = "<DDN>\n" + srcHead;
                    }
                }
                // Compose routine declaration
                _routineDeclaraion = ComposeRoutineResult(srcHead, backStat, errHandler, undoHandler, _stIndent);
                // The leading newline and indent make the new routine start on its own line at the
                // insert position.
                _routineDeclaraion = string.Format("\n{0}{1}", _stIndent, _routineDeclaraion);
                try
                {
                    // The skeleton is written first, and the paste steps below fill its parts by
                    // overwriting them. qMode is NotSilent from the copy button and Silent from
                    // ForceOnContextConflict.
                    writeMod.SetText(insertPos, _routineDeclaraion, ReplaceMode.Skip, qMode);
                }
                catch (GeneralException SetTextEx)
                {
                    //TRAP-handler on copyRoutine for similar software program: C004900B
                    ReturnCodeRobAPI res = (ReturnCodeRobAPI)SetTextEx.HResult;
                    // This return code leads to an OK/Cancel question instead of an error.
                    // Answering OK runs ForceOnContextConflict, which repeats the whole copy with
                    // QueryMode.Silent.
                    if (res == ReturnCodeRobAPI.DuplicatedSymbolNotAllowedInSimilarModules)
                    {
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBoxEventHandlerC004900B),
                                                  _tpsRM.GetString("RAPIDEDIT_TXT_PPWILLBELOST"),
                                                  _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"),
                                                  MessageBoxIcon.Question, MessageBoxButtons.OKCancel);
                        return false;
                    }
                    // Any other write failure goes to ReThrowException with a message naming this
                    // step.
                    ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", SetTextEx, " Failed to write copy declaration! ");
                }

                #region Handle data declaration

                ObjectChildren writeChildren = null;
                ObjectChildrenProcDecl writeProcChildren = null;
                // The copy is found again by its new name and the type chosen in the form, not by
                // insertPos.
                RoutineInfo copyRoutInfo = new RoutineInfo(_tbName.Text, writeMod.Info, _copyType);
                TextPos copyPos;
                TextPos copyRout;
                writeMod.GetSymbolDeclaration(copyRoutInfo.SymbolUrl, out copyPos, out copyRout);
                TextPos dataDeclPos = TextPos.Empty;
                // Only LocalProcDecl makes the copy a procedure. A LocalStandardRoutine copy type
                // reads its parts through ObjectChildren, unlike the source check above.
                bool isWriteProc = (copyRoutInfo.Type == SymbolType.LocalProcDecl);
                if (isWriteProc)
                {
                    writeProcChildren = (ObjectChildrenProcDecl)writeMod.GetObjectChildren(copyPos);
                }
                else
                {
                    writeChildren = (ObjectChildren)writeMod.GetObjectChildren(copyPos);
                }

                if (isProc)
                {
                    dataDeclPos = procChildren.GetDataDeclarationList();
                }
                else
                {
                    dataDeclPos = routChildren.GetDataDeclarationList();
                }
                // Uses the same non-empty test that added <DDN> to srcHead.
                if ((TextPos.Empty != dataDeclPos) &&
                    (dataDeclPos.StartRow <= dataDeclPos.EndRow) &&
                    (dataDeclPos.StartColumn <= dataDeclPos.EndColumn))
                {
                    // Starting at column 1 makes the copied range begin at the start of its first
                    // line.
                    dataDeclPos.StartColumn = 1;
                    try
                    {
                        // Overwrites the copy's data declaration part with the source declarations
                        // taken from _module.
                        writeMod.PasteFromModule(_module, dataDeclPos,
                                                 isWriteProc ? writeProcChildren.GetDataDeclarationList() : writeChildren.GetDataDeclarationList(),
                                                 ReplaceMode.Overwrite);
                    }
                    catch (GeneralException copyException)
                    {
                        // Out of memory goes to ReThrowException. Any other paste failure is
                        // recorded, and the remaining parts are still attempted.
                        if (copyException.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                        {
                            // Copy aborted. If failure is caused by "out of memory".
                            ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", copyException);
                        }
                        else
                        {
                            failedParts = "Data declarations";
                            success = false;
                        }
                    }
                    //Update info, it might have shifted
                    writeMod.GetSymbolDeclaration(copyRoutInfo.SymbolUrl, out copyPos, out copyRout);
                    //Update objectchildren, they might have shifted
                    if (isWriteProc)
                    {
                        writeProcChildren = (ObjectChildrenProcDecl)writeMod.GetObjectChildren(copyPos);
                    }
                    else
                    {
                        writeChildren = (ObjectChildren)writeMod.GetObjectChildren(copyPos);
                    }
                }
                #endregion

                #region Handle Rapid statements

                // Statements are pasted in every case. dataDeclPos is reused to hold the source
                // range of each part in turn.
                if (isProc)
                {
                    dataDeclPos = procChildren.GetStatements();
                }
                else
                {
                    dataDeclPos = routChildren.GetStatements();
                }
                dataDeclPos.StartColumn = 1;
                try
                {
                    // The target is the copy's statement part from the children re-read after the
                    // data paste, because that earlier paste can move it.
                    writeMod.PasteFromModule(_module, dataDeclPos,
                                             isWriteProc ? writeProcChildren.GetStatements() : writeChildren.GetStatements(),
                                             ReplaceMode.Overwrite);
                }
                catch (GeneralException copyException)
                {
                    if (copyException.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                    {
                        // Copy aborted. If failure is caused by "out of memory".
                        ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", copyException);
                    }
                    else
                    {
                        // Example: if both data declarations and statements fail, failedParts
                        // becomes Data declarations, a line break, then Rapid.
                        if (failedParts != string.Empty)
                        {
                            failedParts += "\n";
                        }
                        failedParts += "Rapid";
                        success = false;
                    }
                }
                //Update info, it might have shifted
                writeMod.GetSymbolDeclaration(copyRoutInfo.SymbolUrl, out copyPos, out copyRout);
                //Update objectchildren, they might have shifted
                if (isWriteProc)
                {
                    writeProcChildren = (ObjectChildrenProcDecl)writeMod.GetObjectChildren(copyPos);
                }
                else
                {
                    writeChildren = (ObjectChildren)writeMod.GetObjectChildren(copyPos);
                }

                #endregion

                #region Handle BACKWARD

                if (isProc)
                {
                    // BACKWARD is copied only when both source and copy are procedures, the box is
                    // checked and the source has a backward part. Only writeProcChildren needs
                    // refreshing afterwards.
                    if (isWriteProc)
                    {
                        dataDeclPos = procChildren.GetBackwardStatements();
                        if (this._cbBackward.Checked && (TextPos.Empty != dataDeclPos))
                        {
                            try
                            {
                                writeMod.PasteFromModule(_module, dataDeclPos, 
                                                        writeProcChildren.GetBackwardStatements(),
                                                        ReplaceMode.Overwrite);
                            }
                            catch (GeneralException copyException)
                            {
                                if (copyException.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                                {
                                    // Copy aborted. If failure is caused by "out of memory".
                                    ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", copyException);
                                }
                                else
                                {
                                    if (failedParts != string.Empty)
                                    {
                                        failedParts += "\n";
                                    }
                                    failedParts += "Backward statements";
                                    success = false;
                                }
                            }
                            //Update info, it might have shifted
                            writeMod.GetSymbolDeclaration(copyRoutInfo.SymbolUrl, out copyPos, out copyRout);
                            //Update children, they might have shifted
                            writeProcChildren = (ObjectChildrenProcDecl)writeMod.GetObjectChildren(copyPos);
                        }
                    }
                }
                #endregion

                #region Handle ERROR

                if (isProc)
                {
                    dataDeclPos = procChildren.GetErrorStatements();
                }
                else
                {
                    dataDeclPos = routChildren.GetErrorStatements();
                }
                // ERROR is pasted only when it was requested and the source has an error part.
                if (this._cbError.Checked && (TextPos.Empty != dataDeclPos))
                {
                    try
                    {
                        writeMod.PasteFromModule(_module, dataDeclPos,
                                                 isWriteProc ? writeProcChildren.GetErrorStatements() : writeChildren.GetErrorStatements(),
                                                 ReplaceMode.Overwrite);
                    }
                    catch (GeneralException copyException)
                    {
                        if (copyException.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                        {
                            // Copy aborted. If failure is caused by "out of memory".
                            ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", copyException);
                        }
                        else
                        {
                            if (failedParts != string.Empty)
                            {
                                failedParts += "\n";
                            }
                            failedParts += "Error statements";
                            success = false;
                        }
                    }
                    //Update info, it might have shifted
                    writeMod.GetSymbolDeclaration(copyRoutInfo.SymbolUrl, out copyPos, out copyRout);
                    //Update objectchildren, they might have shifted
                    if (isWriteProc)
                    {
                        writeProcChildren = (ObjectChildrenProcDecl)writeMod.GetObjectChildren(copyPos);
                    }
                    else
                    {
                        writeChildren = (ObjectChildren)writeMod.GetObjectChildren(copyPos);
                    }
                }
                #endregion

                #region Handle UNDO

                if (isProc)
                {
                    dataDeclPos = procChildren.GetUndoStatements();
                }
                else
                {
                    dataDeclPos = routChildren.GetUndoStatements();
                }
                // UNDO is the last part, so positions are not re-read after it, and rollback uses
                // copyPos from the previous step.
                if (this._cbUndo.Checked && (TextPos.Empty != dataDeclPos))
                {
                    try
                    {
                        writeMod.PasteFromModule(_module, dataDeclPos,
                                                 isWriteProc ? writeProcChildren.GetUndoStatements() : writeChildren.GetUndoStatements(),
                                                 ReplaceMode.Overwrite);
                    }
                    catch (GeneralException copyException)
                    {
                        if (copyException.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                        {
                            // Copy aborted. If failure is caused by "out of memory".
                            ExceptionHelp.ReThrowException(this, "ComposeAndWriteCopy", copyException);
                        }
                        else
                        {
                            if (failedParts != string.Empty)
                            {
                                failedParts += "\n";
                            }
                            failedParts += "Undo statements";
                            success = false;
                        }
                    }
                }
                #endregion

                // On a partial failure the new routine is removed through its last known
                // declaration extent, and then a message lists the failed parts. Closing that
                // message closes the dialog with OK, while the method itself returns false.
                if (!success)
                {
                    _tryRollBack(writeMod, copyPos);
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBoxCloseMeHandler),
                                              string.Format(_tpsRM.GetString("VIEWRCO_TXT_FAILEDCOPYSMTS"), failedParts),
                                              _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"),
                                              MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
            catch (GeneralException ex)
            {
                // Thrown failures roll back by looking up the copy by name, because no position is
                // at hand in this catch.
                this._tryRollBack(writeMod);
                if (ex.HResult == (int)ReturnCodeRobAPI.OutOfMemory)
                {
                    this.ShowOutOfMemoryMessage();
                }
                else
                {
                    GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), routineName),
                                ((_tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"))),
                                MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                ExceptionHelp.TraceHandledSystemExceptions(this, "ComposeAndWriteCopy", ex);
                return false;
            }
            catch (Exception ex)
            {
                // Uses the same name-based rollback for other exceptions. Out of memory gets the
                // same user message as the Rapid out-of-memory code.
                this._tryRollBack(writeMod);
                if (ex is System.OutOfMemoryException)
                {
                    ExceptionHelp.HandleException(this, "ComposeAndWriteCopy", ex);
                    this.ShowOutOfMemoryMessage();
                }
                else
                {
                    ExceptionHelp.GenerateException(this, "ComposeAndWriteCopy", ex);
                }
                return false;
            }
            finally
            {
                // writeMod comes from InsertPosition and is owned here, so it is disposed on every
                // path. This method never disposes _module.
                if (null != writeMod)
                {
                    writeMod.Dispose();
                    writeMod = null;
                }
            }
            // True only when every attempted paste succeeded.
            return success;
        }

        /// <summary>
        /// Try to find and delete new created routine with same name as before.
        /// </summary>
        private void _tryRollBack(Module module)
        {
            try
            {
                // Finds the copy by the name currently in the text box and passes its declaration
                // extent to the position-based overload. A null module or an unknown name does
                // nothing.
                if (null != module)
                {
                    SymbolInfo routine = module.GetRoutine(this._tbName.Text);
                    if (null != routine)
                    {
                        TextPos objRout;
                        TextPos dummy;
                        module.GetSymbolDeclaration(routine.SymbolUrl, out objRout, out dummy);
                        _tryRollBack(module, objRout);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rollback is best effort: errors are only traced, so they do not replace the
                // failure that triggered the rollback.
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "_tryRollBack", ex);
            }
        }

        /// <summary>
        /// Try to find and delete new created routine.
        /// </summary>
        private void _tryRollBack(Module module, TextPos routExt)
        {
            try
            {
                // An Empty extent or a null module means there is nothing to delete.
                if ((routExt != TextPos.Empty) && (null != module))
                {
                    SymbolInfo routine = module.GetRoutine(routExt);
                    // The routine at the extent must carry the copy's name, so a stale or wrong
                    // position never deletes a different routine.
                    if ((null != routine) && (routine.Name == this._tbName.Text))
                    {
                        // The removal range covers the rows from the extent's start row to its end
                        // row, starting at column 1.
                        TextPos removePos = new TextPos(module.Info, routExt.StartRow, 1, routExt.EndRow, -1);
                        // Overwriting the range with an empty string deletes the routine text.
                        // NotSilent allows the controller to query the user.
                        module.SetText(removePos, string.Empty, ReplaceMode.Overwrite, QueryMode.NotSilent);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "_tryRollBack", ex);
            }
        }

        /// <summary>
        /// Used to call specific message and close the dialog if out of memory occurs.
        /// </summary>
        protected virtual void ShowOutOfMemoryMessage()
        {
            // Derived dialogs can override this. This version passes a resource text and caption
            // to ShowMessageAndClose.
            this.ShowMessageAndClose(this, _tpsRM.GetString("VIEWRCO_TXT_COPY_ERR_TOBIGROUT"), _tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"));
        }

        /// <summary>
        /// Handles the dialog result for questions about changed program pointer.
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="MessageBoxEventArgs">the event arguments</param>
        private void MessageBoxEventHandlerC004900B(object sender, MessageBoxEventArgs MessageBoxEventArgs)
        {
            try
            {
                // Only OK retries the copy. Cancel does nothing further, and the dialog stays
                // open.
                if (MessageBoxEventArgs.DialogResult == DialogResult.OK)
                {
                    this.ForceOnContextConflict();
                }
            }
            catch (GeneralException ex)
            {
                GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), this._tbName.Text),
                            ((_tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"))),
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "MessageBoxEventHandlerC004900B", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "MessageBoxEventHandlerC004900B", ex);
            }
        }

        /// <summary>
        /// Calls copy in stealth mode to continue previously failed action which had a problem with program pointers.
        /// </summary>
        private void ForceOnContextConflict()
        {
            try
            {
                // Repeats the full copy with QueryMode.Silent, including InsertPosition and the
                // skeleton write. The dialog is then closed with OK whatever value the copy
                // returns.
                this.ComposeAndWriteCopy(QueryMode.Silent);
                this.DialogResult = DialogResult.OK;
                this.CloseMe();
            }
            catch (GeneralException ex)
            {
                GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRCHANGEROUTNAME"), this._tbName.Text),
                            ((_tpsRM.GetString("VIEWRDA_TXT_CMDCHANGE"))),
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
                ExceptionHelp.ReThrowException(this, "ForceOnContextConflict", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ForceOnContextConflict", ex);
            }
        }

        /// <summary>
        /// Event handler for a message box. When the user presses OK in the messagebox the TPS Rapid Edit dialog will be closed.
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event parameters describing the event in detail</param>
        private void MessageBoxCloseMeHandler(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // The message box using this handler offers only OK, so any reply closes the
                // dialog with OK after the partial copy has been rolled back.
                this.DialogResult = DialogResult.OK;
                this.CloseMe();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "MessageBoxCloseMeHandler", ex);
            }
        }

    } //End of TpsCtrlCopyRoutine class
} //End of DRAVEVIO.Robotics.Tps.Controls namespace
