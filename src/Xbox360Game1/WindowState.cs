#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace Xbox360Game1
{
	/// <summary>
	/// Enumerator for the state of a given window.
    /// Some windows draw the Parent window beneath them
    /// letting the Window Manager handle animating to knock-out the viewport
    /// 
    /// Use Starting for animating the window or any other setup.
    /// Then set it to Active.
    /// 
    /// If the WindowManager is told to close the child window, use Ending.
    /// Animate some code in Ending then set your window to Inactive
    /// and the WindowManager will take away the window and do any work on the backing window
    /// ( SeeGameOverWindow );
	/// </summary>
	public enum WindowState
	{
		/// <summary>
		/// Set Starting while a window animates in or sets up, then switch it to Active.
		/// </summary>
		Starting,
		Active,
		/// <summary>
		/// After a close request, animate here, then set Inactive so the WindowManager removes the
		/// window.
		/// </summary>
		Ending,
		Inactive,
	}
}
