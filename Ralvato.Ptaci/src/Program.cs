using System;
using System.Windows.Forms;
using BrivaNor;

namespace Ralvato.Ptaci
{
    static class Program
    {

        /// <summary>
        /// Hlavní vstupní bod aplikace.
        /// </summary>
        /// <param name="args">Argumenty předané operačním systémem.</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Arguments go to the framework before the main window exists, so the window is built
            // after initialization.
            ZProgram.Init(args);

            MainFrame mf = new MainFrame();

            // The framework runs the window under the fixed title.
            ZProgram.ZMain(mf, "Ptáci");
        }

    }

}
