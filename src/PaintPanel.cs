using System.Windows.Forms;

namespace ExpertM4
{
	/// <summary>
	/// Панель, в которую рисуется кадр камеры. Рисует с двойной буферизацией, чтобы кадр не мерцал.
	/// </summary>
	public class PaintPanel : Panel
	{
		public PaintPanel()
		{
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			this.UpdateStyles();
		}
	}
}
