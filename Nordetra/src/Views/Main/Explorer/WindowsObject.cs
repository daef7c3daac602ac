/*
 * Plain data holder for an object's name, name path and kind string.
 */
namespace Nordetra.Views.Main.Explorer
{
    public class WindowsObject
    {
        public string Name { get; set; }

        public string NamePath { get; set; }
        public string ObjectKind { get; set; }

    }
}
