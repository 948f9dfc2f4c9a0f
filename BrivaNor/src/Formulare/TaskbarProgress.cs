using System.Windows.Forms;

namespace BrivaNor.Formulare
{
	/// <summary>
	/// Progress shown on the taskbar button. The Windows taskbar behind it has no counterpart under
	/// Mono: this keeps the state and the value it is given and shows nothing.
	/// </summary>
	public static class TaskbarProgress
	{
		public enum TaskbarStates
		{
			NoProgress,
			Indeterminate,
			Normal,
			Error,
			Paused
		}

		public static TaskbarStates State { get; private set; }
		public static int Value { get; private set; }
		public static int Maximum { get; private set; }

		public static void SetState(TaskbarStates state)
		{
			State = state;
		}

		public static void SetState(ProgressBarStyle style)
		{
			SetState(style == ProgressBarStyle.Marquee ? TaskbarStates.Indeterminate : TaskbarStates.Normal);
		}

		public static void SetValue(int value, int maximum)
		{
			Value = value;
			Maximum = maximum;
		}
	}
}
