/*
 * Shows a single-page setup dialog that either installs or uninstalls depending on the constructor
 * flag. The first button calls Run, which performs the operation and, once done is set, turns the
 * same button into Settings or Close. Errors appear in a message box and re-enable the buttons so
 * the user can retry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
public class Wizard:Form
{
 /// <summary>
 /// remove selects the mode; done switches the first button from performing the operation to
 /// finishing.
 /// </summary>
 bool remove,done;
 Label title=new Label(),text=new Label();
 CheckBox active=new CheckBox();
 Button next=new Button(),cancel=new Button();
 public Wizard(bool uninstall)
 {
  remove=uninstall;Text="TobysPinkMatrix_Screensaver – Setup";ClientSize=new Size(650,390);StartPosition=FormStartPosition.CenterScreen;FormBorderStyle=FormBorderStyle.FixedDialog;MaximizeBox=false;
  BackColor=Color.FromArgb(24,24,32);ForeColor=Color.White;
  title.SetBounds(28,28,595,45);title.Font=new Font("Segoe UI",18,FontStyle.Bold);title.Text=remove?"Uninstall screensaver":"Install Sytatia's Pink Matrix";
  text.SetBounds(30,90,585,170);text.Font=new Font("Segoe UI",10);
  text.Text=remove?"Your previous Windows screensaver will be restored if this one is still selected.\n\nYour appearance settings, backups and this uninstaller will be kept.":"Pink code rain with glowing trails and a Commodore logo.\n\nInstalls for your Windows account. No administrator rights needed.\nYour previous screensaver settings will be backed up.\nYour existing appearance settings will be kept.\n\nFolder: "+Installer.Root;
  // Hidden in uninstall mode; its state is passed to Install as the activate flag.
  active.SetBounds(30,275,590,30);active.Text="Enable screensaver after 20 seconds of inactivity";active.Checked=true;active.Visible=!remove;
  next.SetBounds(375,335,120,32);next.Text=remove?"Uninstall":"Install";next.Click+=Run;
  cancel.SetBounds(510,335,110,32);cancel.Text="Cancel";cancel.Click+=delegate{Close();};
  Controls.AddRange(new Control[]{title,text,active,next,cancel});
 }
 void Run(object sender,EventArgs e)
 {
  // A click after success starts the installed settings program (install mode only) and closes the
  // dialog.
  if(done){if(!remove)System.Diagnostics.Process.Start(Path.Combine(Installer.Root,"TobysPinkMatrix_Settings.exe"));Close();return;}
  // Buttons stay disabled while the work runs synchronously on the UI thread, so it cannot be
  // started twice.
  next.Enabled=false;cancel.Enabled=false;UseWaitCursor=true;
  // done and the finished texts are set only after the call returns without an exception.
  try{if(remove)Installer.Uninstall();else Installer.Install(active.Checked);done=true;title.Text=remove?"Uninstalled":"Installation complete";text.Text=remove?"Program files and Start menu shortcuts have been removed.\nBackups and personal settings have been kept.":"Find Settings and Uninstall in the Windows Start menu.\n\nYou can change colour, speed, trails and the logo at any time.\n\n"+(active.Checked?"The Windows idle timeout is now 20 seconds.\nOn managed PCs, a policy may prevent automatic activation.":"Your current screensaver selection has not been changed.");active.Visible=false;next.Text=remove?"Close":"Settings";cancel.Text="Finish";next.Enabled=true;cancel.Enabled=true;}
  catch(Exception ex){MessageBox.Show(this,ex.Message,"Setup could not be completed",MessageBoxButtons.OK,MessageBoxIcon.Error);next.Enabled=true;cancel.Enabled=true;}
  finally{UseWaitCursor=false;}
 }
}
