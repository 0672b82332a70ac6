using System.Windows.Controls;

namespace Soccer_World_Cup.Components
{
    /// <summary>
    /// The game's menu button.
    /// </summary>
    public class MyButton : Button
    {
    }
}
