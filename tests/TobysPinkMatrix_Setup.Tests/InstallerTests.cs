// Installer as the program calls it, on the stand-ins of stubs/ (run through stubs/windows, which puts libuser32.so on
// LD_LIBRARY_PATH). One class, so that no two tests run at once; HOME (Mono's registry) and XDG_DATA_HOME (Installer.Root)
// point at a temp folder, off the account's own install and registry.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;
public class InstallerTests
{
 /// <summary>
 /// A per-run folder under the temp path; the GUID in "N" format keeps runs apart.
 /// </summary>
 static readonly string Home=Path.Combine(Path.GetTempPath(),"PinkSetupHome-"+Guid.NewGuid().ToString("N"));
 /// <summary>
 /// The static constructor runs once, before the first test, so HOME, XDG_DATA_HOME and the working
 /// folder are set before any test reads Installer.Root.
 /// </summary>
 static InstallerTests(){Directory.CreateDirectory(Home);Environment.SetEnvironmentVariable("HOME",Home);Environment.SetEnvironmentVariable("XDG_DATA_HOME",Path.Combine(Home,"data"));Environment.CurrentDirectory=Home;}
 static string Scr{get{return Path.Combine(Installer.Root,"TobysPinkMatrix_Screensaver.scr");}}
 static RegistryKey Desktop(){return Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",true);}
 public InstallerTests()
 {
  // The StartsWith check fails the test before the recursive delete if Installer.Root lies outside
  // the temp folder.
  Assert.StartsWith(Home,Installer.Root);if(Directory.Exists(Installer.Root))Directory.Delete(Installer.Root,true);
  // With false, DeleteSubKeyTree does not throw when the key is missing. Every test then starts
  // from the same desktop values: no SCRNSAVE.EXE, ScreenSaveActive "0" and ScreenSaveTimeOut
  // "600".
  Registry.CurrentUser.DeleteSubKeyTree(Installer.UninstallKey,false);Registry.CurrentUser.DeleteSubKeyTree(@"Control Panel\Desktop",false);
  using(var key=Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop")){key.SetValue("ScreenSaveActive","0");key.SetValue("ScreenSaveTimeOut","600");}
 }
 /// <summary>
 /// Installer.Install is expected to end in NotImplementedException, and the tests check the files
 /// and registry values it leaves behind.
 /// </summary>
 static void Install(bool activate){Assert.Throws<NotImplementedException>(()=>Installer.Install(activate));}
 /// <summary>
 /// Passing null for scr asserts that SCRNSAVE.EXE is absent, since GetValue returns null for a
 /// missing value.
 /// </summary>
 static void AssertDesktop(object scr,string active,string timeout){using(var key=Desktop()){Assert.Equal(scr,key.GetValue("SCRNSAVE.EXE"));Assert.Equal(active,key.GetValue("ScreenSaveActive"));Assert.Equal(timeout,key.GetValue("ScreenSaveTimeOut"));}}
 [Fact]
 public void SelfTestPassesOnTheEmbeddedPayload(){Assert.Equal(0,Installer.SelfTest());}
 [Fact]
 public void InstallWritesFilesBacksUpAndActivates()
 {
  Install(true);
  foreach(var n in new[]{"TobysPinkMatrix_Screensaver.scr","TobysPinkMatrix_Settings.exe","Uninstall.exe","product.txt"})Assert.True(File.Exists(Path.Combine(Installer.Root,n)),n);
  SavedDesktop saved;using(var fs=File.OpenRead(Path.Combine(Installer.Root,"previous-desktop.xml")))saved=(SavedDesktop)new System.Xml.Serialization.XmlSerializer(typeof(SavedDesktop)).Deserialize(fs);
  // Each backup entry is formatted as Name:Present:Value. SCRNSAVE.EXE was absent before the
  // install, so it reads "False" with an empty value.
  Assert.Equal(new[]{"SCRNSAVE.EXE:False:","ScreenSaveActive:True:0","ScreenSaveTimeOut:True:600"},Array.ConvertAll(saved.Values,v=>v.Name+":"+v.Present+":"+v.Value));
  // Activation points SCRNSAVE.EXE at the installed .scr and sets active "1" with a timeout of
  // "20".
  AssertDesktop(Scr,"1","20");
  using(var key=Registry.CurrentUser.OpenSubKey(Installer.UninstallKey))Assert.NotNull(key);
 }
 [Fact]
 public void InstallUntickedLeavesTheSelection(){Install(false);Assert.True(File.Exists(Scr));AssertDesktop(null,"0","600");}
 [Fact]
 public void UninstallRestoresAndKeepsBackups()
 {
  Install(true);Installer.Uninstall();
  // The backup restores "0" and "600" and removes SCRNSAVE.EXE, because it was recorded as absent.
  AssertDesktop(null,"0","600");
  Assert.False(File.Exists(Scr));Assert.False(File.Exists(Path.Combine(Installer.Root,"TobysPinkMatrix_Settings.exe")));
  foreach(var n in new[]{"previous-desktop.xml","product.txt","Uninstall.exe"})Assert.True(File.Exists(Path.Combine(Installer.Root,n)),n);
  using(var key=Registry.CurrentUser.OpenSubKey(Installer.UninstallKey))Assert.Null(key);
 }
 [Fact]
 public void UninstallKeepsAnotherSelection()
 {
  // If another screensaver is chosen after the install, Uninstall leaves the desktop values as
  // they are but still deletes the files.
  Install(true);using(var key=Desktop())key.SetValue("SCRNSAVE.EXE","other.scr");
  Installer.Uninstall();AssertDesktop("other.scr","1","20");Assert.False(File.Exists(Scr));
 }
 [Fact]
 public void UninstallRefusesWithoutMarker()
 {
  // Without product.txt, Uninstall throws and leaves both the files and the desktop values
  // unchanged.
  Install(true);File.Delete(Path.Combine(Installer.Root,"product.txt"));
  Assert.Contains("Installation marker is missing",Assert.Throws<InvalidOperationException>(()=>Installer.Uninstall()).Message);
  Assert.True(File.Exists(Scr));AssertDesktop(Scr,"1","20");
 }
 [Fact]
 public void WriteFilesRollsBackWhenACopyFails()
 {
  var root=Path.Combine(Home,"rollback");Directory.CreateDirectory(root);File.WriteAllText(Path.Combine(root,"old.txt"),"old");File.WriteAllText(Path.Combine(root,"held.txt"),"held");
  var payload=new Dictionary<string,byte[]>{{"old.txt",new byte[]{1}},{"new.txt",new byte[]{2}},{"held.txt",new byte[]{3}}};
  // The open stream shares read only, so writing held.txt fails while the stream stays open
  // through the call.
  using(new FileStream(Path.Combine(root,"held.txt"),FileMode.Open,FileAccess.Read,FileShare.Read))Assert.ThrowsAny<IOException>(()=>Installer.WriteFiles(root,payload));
  // After the failure, old.txt keeps its content, new.txt is gone and no stage-* folder remains.
  Assert.Equal("old",File.ReadAllText(Path.Combine(root,"old.txt")));Assert.False(File.Exists(Path.Combine(root,"new.txt")));Assert.Empty(Directory.GetDirectories(root,"stage-*"));
 }
}
