/*
 * Installs and removes a per-user screensaver from a gzip payload embedded in the running
 * executable. Install backs up three desktop registry values, unpacks the verified payload into a
 * folder under local application data, copies itself there as Uninstall.exe and writes a marker
 * file. It then optionally points the desktop at the installed .scr, registers an uninstall entry
 * and creates Start-menu shortcuts. Uninstall requires the marker, restores the backed-up values
 * only while the installed .scr is still selected, and deletes only payload files and shortcuts.
 * Main runs a file-only self-test or opens the wizard.
 */
using System;
using System.Collections.Generic;
using System.IO;
/// <summary>
/// One backed-up registry value; Present separates a missing value, which Uninstall deletes, from
/// one it rewrites with Value.
/// </summary>
public class SavedValue { public string Name; public bool Present; public string Value; }
public class SavedDesktop { public SavedValue[] Values; }
public static class Installer
{
 public const string Product="TobysPinkMatrix_Screensaver";
 /// <summary>
 /// Only these desktop values are backed up, and Uninstall rejects any saved entry whose name is
 /// not in this list.
 /// </summary>
 static readonly string[] Names={"SCRNSAVE.EXE","ScreenSaveActive","ScreenSaveTimeOut"};
 public const string UninstallKey=@"Software\Microsoft\Windows\CurrentVersion\Uninstall\TobysPinkMatrix_Screensaver";
 [System.Runtime.InteropServices.DllImport("user32.dll",EntryPoint="SystemParametersInfo",SetLastError=true)]static extern bool SystemParametersInfo(uint action,uint param,IntPtr data,uint flags);
 public static string Root{get{return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),Product);}}
 /// <summary>
 /// Reads the "payload" resource as an Int32 tag, an Int32 count from 1 to 30, then per file a
 /// string name, an Int32 length, a 32-byte SHA-256 and the bytes. Names with a directory part,
 /// slash, backslash or colon, or lengths outside 0 to 10,000,000, throw; so do a short read, a
 /// hash mismatch, or a duplicate name (case-insensitive) via Dictionary.Add.
 /// </summary>
 public static Dictionary<string,byte[]> Payload(){var files=new Dictionary<string,byte[]>(StringComparer.OrdinalIgnoreCase);
using(var input=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("payload"))using(var gz=new System.IO.Compression.GZipStream(input,System.IO.Compression.CompressionMode.Decompress))using(var br=new BinaryReader(gz)){
if(br.ReadInt32()!=827150420)throw new InvalidDataException("Invalid payload");int count=br.ReadInt32();if(count<1||count>30)throw new InvalidDataException();for(int i=0;i<count;i++){string name=br.ReadString();int len=br.ReadInt32();byte[] hash=br.ReadBytes(32);if(name!=Path.GetFileName(name)||name.IndexOfAny(new[]{'/','\\',':'})>=0||len<0||len>10000000)throw new InvalidDataException();byte[] bytes=br.ReadBytes(len);if(bytes.Length!=len)throw new EndOfStreamException();using(var sha=System.Security.Cryptography.SHA256.Create()){if(Convert.ToBase64String(hash)!=Convert.ToBase64String(sha.ComputeHash(bytes)))throw new InvalidDataException("Checksum: "+name);}files.Add(name,bytes);}}
return files;
}
/// <summary>
/// Serializes into path plus ".new" first, then replaces or moves it over path, so a failed
/// serialization leaves the existing file as it was.
/// </summary>
static void XmlSave(string path,object data,Type t){var tmp=path+".new";using(var s=File.Create(tmp))new System.Xml.Serialization.XmlSerializer(t).Serialize(s,data);if(File.Exists(path))File.Replace(tmp,path,null);else File.Move(tmp,path);}
/// <summary>
/// Writes every file into a fresh stage folder before touching root, then copies each over root
/// while keeping any earlier contents. On failure the already copied files are restored or deleted
/// and the exception rethrown. Files in root that are not in the payload, such as settings.xml, are
/// left alone, and the stage folder is emptied and removed in finally.
/// </summary>
public static void WriteFiles(string root,Dictionary<string,byte[]>payload)
{
 Directory.CreateDirectory(root);
 var stage=Path.Combine(root,"stage-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(stage);
 var changed=new List<string>();var originals=new Dictionary<string,byte[]>();
 try{foreach(var e in payload)File.WriteAllBytes(Path.Combine(stage,e.Key),e.Value);
  foreach(var e in payload){var target=Path.Combine(root,e.Key);if(File.Exists(target))originals[e.Key]=File.ReadAllBytes(target);File.Copy(Path.Combine(stage,e.Key),target,true);changed.Add(e.Key);}
 }catch{foreach(var n in changed){var t=Path.Combine(root,n);if(originals.ContainsKey(n))File.WriteAllBytes(t,originals[n]);else File.Delete(t);}throw;}
 finally{foreach(var f in Directory.GetFiles(stage))File.Delete(f);Directory.Delete(stage);}
}
/// <summary>
/// Returns early if previous-desktop.xml exists, so a reinstall does not overwrite the first backup
/// with values this installer set itself.
/// </summary>
static void BackupDesktop(string root)
{string path=Path.Combine(root,"previous-desktop.xml");if(File.Exists(path))return;var list=new List<SavedValue>();using(var key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",false))foreach(var n in Names){object o=key.GetValue(n);list.Add(new SavedValue{Name=n,Present=o!=null,Value=o==null?null:o.ToString()});}XmlSave(path,new SavedDesktop{Values=list.ToArray()},typeof(SavedDesktop));}
/// <summary>
/// Pushes the stored values to the running session: the timeout (600 if missing, skipped if it is
/// not a non-negative integer) and the active flag, where only "1" means on. A false return from
/// either call throws.
/// </summary>
static void Refresh(string root)
{using(var key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",false)){uint timeout;if(uint.TryParse(key.GetValue("ScreenSaveTimeOut","600").ToString(),out timeout)&&!SystemParametersInfo(15,timeout,IntPtr.Zero,3))throw new InvalidOperationException("Windows could not apply the idle timeout.");if(!SystemParametersInfo(17,key.GetValue("ScreenSaveActive","0").ToString()=="1"?1u:0u,IntPtr.Zero,3))throw new InvalidOperationException("Windows could not apply screensaver activation.");}
}
public static void Install(bool activate)
{
 // The backup is taken before any desktop value changes, and product.txt is written only after
 // files are in place, so Uninstall refuses a half-finished install.
 string root=Root;Directory.CreateDirectory(root);BackupDesktop(root);WriteFiles(root,Payload());
 // Skipped when already running as Uninstall.exe, since copying a file onto itself would fail.
 var uninstall=Path.Combine(root,"Uninstall.exe");if(!string.Equals(System.Reflection.Assembly.GetExecutingAssembly().Location,uninstall,StringComparison.OrdinalIgnoreCase))File.Copy(System.Reflection.Assembly.GetExecutingAssembly().Location,uninstall,true);
 File.WriteAllText(Path.Combine(root,"product.txt"),Product);
  // All three are written as strings; "20" is the idle timeout in seconds, matching the wizard's
  // checkbox text, and Refresh then applies it.
  if(activate)using(var key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",true)){key.SetValue("SCRNSAVE.EXE",Path.Combine(root,"TobysPinkMatrix_Screensaver.scr"),Microsoft.Win32.RegistryValueKind.String);key.SetValue("ScreenSaveActive","1",Microsoft.Win32.RegistryValueKind.String);key.SetValue("ScreenSaveTimeOut","20",Microsoft.Win32.RegistryValueKind.String);}
 if(activate)Refresh(root);
 using(var key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(UninstallKey)){key.SetValue("DisplayName",Product);key.SetValue("DisplayVersion","1.2.0");key.SetValue("Publisher","Sytatia");key.SetValue("InstallLocation",root);key.SetValue("UninstallString","\""+uninstall+"\" /uninstall");key.SetValue("NoModify",1,Microsoft.Win32.RegistryValueKind.DWord);key.SetValue("NoRepair",1,Microsoft.Win32.RegistryValueKind.DWord);}
 // Start-menu shortcuts
 var folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),Product);Directory.CreateDirectory(folder);
 WriteShortcut(Path.Combine(folder,"Settings.lnk"),Path.Combine(root,"TobysPinkMatrix_Settings.exe"),"");
 WriteShortcut(Path.Combine(folder,"Uninstall.lnk"),uninstall,"/uninstall");
}
/// <summary>
/// Drives the WScript.Shell COM object through late binding, sets the working directory to the
/// target's folder, and releases both COM objects in finally even if Save throws.
/// </summary>
static void WriteShortcut(string path,string target,string arguments)
{var t=Type.GetTypeFromProgID("WScript.Shell");var shell=Activator.CreateInstance(t);object shortcut=null;try{shortcut=t.InvokeMember("CreateShortcut",System.Reflection.BindingFlags.InvokeMethod,null,shell,new object[]{path});shortcut.GetType().InvokeMember("TargetPath",System.Reflection.BindingFlags.SetProperty,null,shortcut,new object[]{target});shortcut.GetType().InvokeMember("Arguments",System.Reflection.BindingFlags.SetProperty,null,shortcut,new object[]{arguments});shortcut.GetType().InvokeMember("WorkingDirectory",System.Reflection.BindingFlags.SetProperty,null,shortcut,new object[]{Path.GetDirectoryName(target)});shortcut.GetType().InvokeMember("Save",System.Reflection.BindingFlags.InvokeMethod,null,shortcut,null);}finally{if(shortcut!=null)System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);}}
public static void Uninstall()
{
 // Refuses to delete anything unless the marker in root holds exactly this product name.
 string root=Root;if(!File.Exists(Path.Combine(root,"product.txt"))||File.ReadAllText(Path.Combine(root,"product.txt"))!=Product)throw new InvalidOperationException("Installation marker is missing. No files removed.");
 using(var key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",true))
 if(string.Equals(key.GetValue("SCRNSAVE.EXE","").ToString(),Path.Combine(root,"TobysPinkMatrix_Screensaver.scr"),StringComparison.OrdinalIgnoreCase)){SavedDesktop s;using(var fs=File.OpenRead(Path.Combine(root,"previous-desktop.xml")))s=(SavedDesktop)new System.Xml.Serialization.XmlSerializer(typeof(SavedDesktop)).Deserialize(fs);foreach(var v in s.Values){if(Array.IndexOf(Names,v.Name)<0)throw new InvalidDataException();if(v.Present)key.SetValue(v.Name,v.Value,Microsoft.Win32.RegistryValueKind.String);else key.DeleteValue(v.Name,false);}}
 Refresh(root);
 // Re-reads and re-verifies the payload to get the file names, so backups, settings.xml,
 // Uninstall.exe and product.txt remain in root.
 foreach(string n in Payload().Keys){var f=Path.Combine(root,n);if(File.Exists(f))File.Delete(f);}
 // The Start-menu folder is removed only when nothing else is left in it.
 var folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),Product);foreach(string n in new[]{"Settings.lnk","Uninstall.lnk"}){string sc=Path.Combine(folder,n);if(File.Exists(sc))File.Delete(sc);}if(Directory.Exists(folder)&&Directory.GetFileSystemEntries(folder).Length==0)Directory.Delete(folder);
 Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(UninstallKey,false);
}
/// <summary>
/// Installs twice into a new temp folder, checking that a non-payload file survives the second run
/// and each payload file matches byte for byte. Returns 0 after writing result.txt, or 1 on any
/// exception, without touching the registry.
/// </summary>
public static int SelfTest()
{
 var temp=Path.Combine(Path.GetTempPath(),"PinkSetupTest-"+Guid.NewGuid().ToString("N"));
 try{var payload=Payload();WriteFiles(temp,payload);File.WriteAllText(Path.Combine(temp,"settings.xml"),"preserve me");WriteFiles(temp,payload);if(File.ReadAllText(Path.Combine(temp,"settings.xml"))!="preserve me")throw new Exception("Settings lost");foreach(var e in payload)if(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(temp,e.Key)))!=Convert.ToBase64String(e.Value))throw new Exception("Payload mismatch");File.WriteAllText(Path.Combine(temp,"result.txt"),"PASS: embedded checksums, staged install, repeated upgrade, appearance preservation. No registry changes.");return 0;}
 catch{return 1;}
}
/// <summary>
/// "/selftest" returns the test result without any window; "/uninstall" opens the wizard in removal
/// mode. The STA thread suits WinForms and the shell COM object.
/// </summary>
[STAThread]
public static int Main(string[] args)
{if(args.Length>0&&args[0]=="/selftest")return SelfTest();System.Windows.Forms.Application.EnableVisualStyles();System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);System.Windows.Forms.Application.Run(new Wizard(args.Length>0&&args[0]=="/uninstall"));return 0;}
}
