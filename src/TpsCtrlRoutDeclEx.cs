/*
 * Adds a task selector above the module selector of the routine declaration view. Construction
 * moves the base controls into a new layout and adds a task label and combo. ActiveRapidScope
 * fills the combo with the names of the controller's tasks, read from the Rapid domain and cached
 * in _tasks, and selects the current task. Choosing another task rebuilds the module combo from
 * that task, and SelectedTaskInfo returns the cached task whose name the combo shows.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Routine declaration view with task selection.
	/// </summary>
	public abstract class TpsCtrlRoutDeclEx : TpsCtrlRoutineDeclaration {
		#region General
		/// <summary>
		/// _lbTask and _cbTask are created in InitializeComponent and added to MainPanel at Top
		/// 160, then disposed and nulled in Dispose.
		/// </summary>
		protected System.Windows.Forms.Label _lbTask;
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox _cbTask;
		/// <summary>
		/// Cache of the controller's tasks, empty at construction. Each lookup fetches the tasks
		/// again while the cache is empty.
		/// </summary>
		TaskInfo[] _tasks;
		/// <summary>
		/// The order matters. PlaceBaseComponents moves the base controls first to free the row at
		/// Top 160 for the task selector. InitializeComponent then creates _cbTask, and DRAVEVIOInit
		/// must run after that because it uses _cbTask.
		/// </summary>
		public TpsCtrlRoutDeclEx() :base() {
			try
			{
				_tasks = new TaskInfo[0];
				PlaceBaseComponents();
				InitializeComponent();
				DRAVEVIOInit();
			}			
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this, "TpsCtrlRoutDeclEx", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this, "TpsCtrlRoutDeclEx", TheException); }
		}
		#endregion
		#region UI 
		private void DRAVEVIOInit () {
			_cbTask.Name = "RtnDecExTaskCbox";	
		}
		private void PlaceBaseComponents() {
			try
			{
				if(MainPanel.Controls.Contains(_lbTitle)) {
					MainPanel.Controls.Remove(_lbTitle);
				}
				// The rows step by 38 pixels: name at 8, type at 46, parameters at 84, data type
				// at 122, the task row at 160 and the module at 198.
				_lbName.Top = 8;
				_tbName.Top = _lbName.Top;
				_btName.Top = _lbName.Top;
			
				_lbType.Top = 46;
				_cbRoutineType.Top = _lbType.Top;

				_lbParameters.Top = 84;
				_tbParameter.Top = _lbParameters.Top;
				_btParameters.Top = _lbParameters.Top;
			
				_lbDataType.Top = 122;
				_tbDataType.Top = _lbDataType.Top;
				_btDataType.Top = _lbDataType.Top;

				_lbInModule.Top = 198;
				_cbModule.Top = _lbInModule.Top;
			
				// The four checkboxes sit on two rows, 232 and 275. Undo shares the first row with
				// local declaration, and Backward shares the second with Error; each label sits 4
				// pixels lower than its box.
				_lbLocalDeclaration.Height = 35;
				_lbLocalDeclaration.Top = 236;
				_cbLocalDeclaration.Top = 232;

				_lbError.Height = 35;
				_lbError.Top = 279;
				_cbError.Top = 275;

				_lbUndo.Height = 35;
				_lbUndo.Top = 236;
				_cbUndo.Top = 232;
						
				_lbBackward.Height = 35;
				_lbBackward.Top = 279;
				_cbBackward.Top = 275;		
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"PlaceBaseComponents", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"PlaceBaseComponents", TheException); }
		}
		
		private void InitializeComponent() {
			try
			{
				this._lbTask = new System.Windows.Forms.Label();
				this._cbTask = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
				
				this._lbTask.Size = new System.Drawing.Size(210, 30);
				this._lbTask.Location = new System.Drawing.Point(50, 160);
				this._lbTask.Font = TpsFont.Font12b;
				this._lbTask.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLTASKCOLON");
				
				this._cbTask.Size = new System.Drawing.Size(332, 30);
				this._cbTask.Location = new System.Drawing.Point(268, 160);
				this._cbTask.SelectedIndexChanged += new EventHandler(OnSelectedTaskChanged);
				
				MainPanel.Controls.Add(this._lbTask);
				MainPanel.Controls.Add(this._cbTask);
			}			
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"InitializeComponent", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"InitializeComponent", TheException); }
		}
		#endregion
		#region Local functions
		
		private TaskInfo[] GetTaskInfos() {
			TaskInfo[] toReturn = new TaskInfo[0];
			try {
				// The Rapid domain object is opened only to read its Tasks and is disposed at
				// once.
				using(Rapid rapidDomain = new Rapid()) {
					toReturn = rapidDomain.Tasks;
				}
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"GetTaskInfos", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"GetTaskInfos", TheException); }
			return toReturn;
		}
		
		private void AddTasksToTaskComboBox() {
			try
			{
				// The combo is cleared first, so repeated calls do not duplicate names. With no
				// tasks, a single disabled N/A entry is shown.
				_cbTask.Items.Clear();
				if(_tasks == null || _tasks.Length < 1) {
					_tasks = GetTaskInfos();
				}
			
				if(_tasks.Length > 0) {
					foreach(TaskInfo ti in _tasks) {
						_cbTask.Items.Add(ti.Name);
					}		
					_cbTask.Enabled = true;
				}
				else {
					_cbTask.Items.Add("N/A");
					_cbTask.Enabled = false;
				}
						
			}
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"AddTasksToTaskComboBox", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"AddTasksToTaskComboBox", TheException); }
		}
		
		private void OnSelectedTaskChanged(object sender, System.EventArgs e) {
			try
			{
				// The handler is detached while the module list is rebuilt to avoid reentering
				// itself. It is attached again in finally, also after an exception.
				_cbTask.SelectedIndexChanged -= new System.EventHandler(OnSelectedTaskChanged);
				if(_tasks.Length < 1) {
					_tasks = GetTaskInfos();
				}
			
				// The first task whose name equals the combo text is wrapped in a Task for the
				// module list. The using block disposes it before break leaves the loop.
				foreach(TaskInfo taskInfo in _tasks) {
					if (taskInfo.Name == _cbTask.Text.ToString()) {
						using(var task = new Task(taskInfo)) {
							AddModulesToModuleCombobox(task);
							break;
						}						
					}
				}				
				// Selects the first entry of the module list just rebuilt.
				_cbModule.SelectedIndex = 0;
			}
			catch (Exception TheException) { ExceptionHelp.HandleException(this,"OnSelectedTaskChanged", TheException); }
			finally { _cbTask.SelectedIndexChanged += new System.EventHandler(OnSelectedTaskChanged); }
		}
		
		public override TaskInfo SelectedTaskInfo {
			get 	{
				// Falls back to the active task's info when no cached task name matches the combo
				// text, as when it shows N/A.
				TaskInfo toReturn = _task.Info;
				try
				{
					if(_tasks.Length < 1) {
						_tasks = GetTaskInfos();
					}
			
					foreach(TaskInfo taskInfo in _tasks) {
						if (taskInfo.Name == _cbTask.Text.ToString()) {
							toReturn = taskInfo;
							break;
						}
					}
				}
				catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"SelectedTaskInfo", TheException); }
				catch (Exception TheException) { ExceptionHelp.GenerateException(this,"SelectedTaskInfo", TheException); }
				return toReturn;
			}
		}
		
		public override void ActiveRapidScope(Task task, ModuleInfo moduleInfo
			, RoutineInfo routineInfo) 
		{
			try
			{
				base.ActiveRapidScope(task,moduleInfo,routineInfo);

				AddTasksToTaskComboBox();
				// The combo text is set to the current task with the handler detached, so
				// OnSelectedTaskChanged does not run and rebuild the module list.
				_cbTask.SelectedIndexChanged -= new System.EventHandler(OnSelectedTaskChanged);
				if(this._task != null) {
					_cbTask.Text = this._task.Name;
				}
				else {
					_cbTask.Items.Add("N/A");
					_cbTask.Text = "N/A";
					_cbTask.Enabled = false;
				}
				_cbTask.SelectedIndexChanged += new System.EventHandler(OnSelectedTaskChanged);
			}								
			catch (GeneralException TheException) { ExceptionHelp.ReThrowException(this,"ActiveRapidScope", TheException); }
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"ActiveRapidScope", TheException); }
		}

		protected override void Dispose(bool Disposing) {
			try
			{
				// The IsDisposed check turns repeat calls into no-ops. The controls are disposed
				// and nulled only when Disposing is true, and base.Dispose runs inside the same
				// check.
				if(!IsDisposed) {
					if(Disposing) {
						if(_cbTask != null) 
							_cbTask.Dispose();
						_cbTask = null;
					
						if(_lbTask != null) 
							_lbTask.Dispose();
						_lbTask = null;
							
						_tasks = null;
					}
					base.Dispose (Disposing);
				}
			}
			catch (Exception TheException) { ExceptionHelp.GenerateException(this,"Dispose", TheException); }
		}
		#endregion
	}
}
