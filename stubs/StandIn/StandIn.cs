// Stand-in for the screensaver's own programs, TobysPinkMatrix_Screensaver.scr and TobysPinkMatrix_Settings.exe: the
// maker's product, not in this repo. The build packs this one program under both names into Setup's payload. It only
// opens a window naming the file it was started as and the arguments it was given (Windows starts a .scr with /s, /c or /p).
using System;
using System.Drawing;
using System.Windows.Forms;
public static class StandIn
{
[STAThread]
public static void Main(string[] args)
{var form=new Form{Text="Stand-in",ClientSize=new Size(500,120)};form.Controls.Add(new Label{Dock=DockStyle.Fill,Text="Stand-in for "+System.Reflection.Assembly.GetEntryAssembly().Location+"\nArguments: "+string.Join(" ",args)});Application.Run(form);}
}
