using System;
using System.Windows.Forms;
using buttonImage;

namespace ButtonImageExample
{
    /// <summary>
    /// Shows the buttonImage control in a window. The first argument sets its mouseEnable by name
    /// (NormalOnly when none is given); each ButtonClick prints the button and getButtonData().
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            buttonImageViewClass view = new buttonImageViewClass();
            view.Dock = DockStyle.Fill;
            view.mouseEnable = (buttonImageViewClass.MouseEnableFlag)Enum.Parse(typeof(buttonImageViewClass.MouseEnableFlag), args.Length > 0 ? args[0] : "NormalOnly");
            view.ButtonClick += (sender, button) => Console.WriteLine(button + " " + view.getButtonData().ToString("X4"));
            Form form = new Form();
            form.Text = "buttonImage " + view.mouseEnable;
            form.ClientSize = new System.Drawing.Size(400, 300);
            form.Controls.Add(view);
            Application.Run(form);
        }
    }
}
