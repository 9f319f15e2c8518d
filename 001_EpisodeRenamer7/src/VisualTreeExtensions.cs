using System.Windows;
using System.Windows.Media;

namespace EpisodeRenamer7
{
	public static class VisualTreeExtensions
	{
		/// <summary>
		/// Climbs the visual tree to the nearest parent of type T; null where there is none.
		/// </summary>
		public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
		{
			var parent = VisualTreeHelper.GetParent(child);
			while (parent != null && !(parent is T))
				parent = VisualTreeHelper.GetParent(parent);
			return parent as T;
		}
	}
}
