using System.Windows;

namespace EpisodeRenamer7 {
  public partial class App : Application {
  }
}
