using NordetraInterfaces;
using System.Windows;

namespace Nordetra.Views.Main
{
    class MyInterface : IMyinterface
    {
        // This is a function that can be called by an external program:
        public void HandleCommandLineParameters(string commandLine)
        {
            MainWindow window = Application.Current.MainWindow as MainWindow;

            // The command line is shown exactly as received, without parsing.
            MessageBox.Show(commandLine);
        }
    }

}
