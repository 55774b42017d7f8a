/*
 * Installs a bundled executable and script into a per-user folder under local application data,
 * adds two Start menu shortcuts and a per-user uninstall registry entry, and can remove them
 * again. Main chooses the mode: a single --remove argument removes, and anything else opens a
 * two-button window. Every install or removal first checks that the installed copy is not running
 * and that no folder on the install path is a link. When removal starts from the install folder,
 * the setup executable is copied to a new temp folder and run from there, because Windows cannot
 * delete a running image's own file.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
namespace SolraDor {
 static class Setup {
  /// <summary>
  /// Lives under HKEY_CURRENT_USER, so creating it during install and deleting it during removal
  /// needs no administrator rights.
  /// </summary>
  const string Key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CyleFen";
  static readonly string Base=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"OBRENEX","JUMPER");
  /// <summary>
  /// Every installed file goes here, and removal deletes only this folder. The data folder beside
  /// it under Base keeps the device settings.
  /// </summary>
  static readonly string Bin=Path.Combine(Base,"bin");
  static readonly string Menu=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"OBRENEX JUMPER");
  /// <summary>
  /// Creates the folder first, then checks it and each parent up to the drive root, where Parent is
  /// null. Any level marked as a reparse point aborts the run, but folders already created stay in
  /// place.
  /// </summary>
  static void SafeDir(string path){Directory.CreateDirectory(path);for(var d=new DirectoryInfo(path);d!=null;d=d.Parent)if((d.Attributes&FileAttributes.ReparsePoint)!=0)throw new IOException("Installation path contains a link. Refusing to write.");}
  /// <summary>
  /// An existing target that is a link is refused before it is overwritten. FileMode.Create either
  /// truncates or creates the file. A null resource stream means no embedded resource has exactly
  /// that name.
  /// </summary>
  static void Extract(string name,string target){ if(File.Exists(target)&&(File.GetAttributes(target)&FileAttributes.ReparsePoint)!=0)throw new IOException("Installation file is a link."); using(var s=Assembly.GetExecutingAssembly().GetManifestResourceStream(name)) { if(s==null)throw new IOException("Missing bundled application.");using(var f=new FileStream(target,FileMode.Create,FileAccess.Write,FileShare.None))s.CopyTo(f);} }
  /// <summary>
  /// Drives the WScript.Shell COM object through late binding. Every shortcut is saved as
  /// Menu\name.lnk and gets Bin as its working directory.
  /// </summary>
  static void Link(string target,string name,string arguments=""){var t=Type.GetTypeFromProgID("WScript.Shell"); if(t==null)throw new IOException("Windows shortcut service unavailable."); var shell=Activator.CreateInstance(t); var link=t.InvokeMember("CreateShortcut",BindingFlags.InvokeMethod,null,shell,new object[]{Path.Combine(Menu,name+".lnk")}); var lt=link.GetType(); lt.InvokeMember("TargetPath",BindingFlags.SetProperty,null,link,new object[]{target}); lt.InvokeMember("Arguments",BindingFlags.SetProperty,null,link,new object[]{arguments}); lt.InvokeMember("WorkingDirectory",BindingFlags.SetProperty,null,link,new object[]{Bin}); lt.InvokeMember("Save",BindingFlags.InvokeMethod,null,link,null); Marshal.FinalReleaseComObject(link); Marshal.FinalReleaseComObject(shell);}
  /// <summary>
  /// Only processes whose main module is the installed Jumper.exe block the run, so copies
  /// elsewhere do not. If MainModule throws Win32Exception, the path cannot be read, so the copy is
  /// treated as possibly running.
  /// </summary>
  static void CheckStopped(){foreach(var p in Process.GetProcessesByName("Jumper")) using(p){ try{ if(string.Equals(p.MainModule.FileName,Path.Combine(Bin,"Jumper.exe"),StringComparison.OrdinalIgnoreCase))throw new InvalidOperationException("Quit the installed JUMPER from its tray before installing or removing.");}catch(System.ComponentModel.Win32Exception){throw new InvalidOperationException("Cannot verify whether JUMPER is running. Quit it before continuing.");}}}
  /// <summary>
  /// The setup executable is copied into Bin so the uninstall string and the Remove shortcut have a
  /// stable target. The copy is skipped when setup already runs from Bin, since a file cannot be
  /// copied over itself.
  /// </summary>
  static void Install(){CheckStopped(); SafeDir(Bin);SafeDir(Menu);Extract("Jumper.exe",Path.Combine(Bin,"Jumper.exe"));Extract("jumper_inbox.py",Path.Combine(Bin,"jumper_inbox.py"));string self=Assembly.GetExecutingAssembly().Location,setup=Path.Combine(Bin,"JumperSetup.exe");if(!string.Equals(self,setup,StringComparison.OrdinalIgnoreCase))File.Copy(self,setup,true);File.WriteAllText(Path.Combine(Bin,"Jumper.exe.config"),"<?xml version=\"1.0\"?><configuration><startup><supportedRuntime version=\"v4.0\" sku=\".NETFramework,Version=v4.5\"/></startup></configuration>");Link(Path.Combine(Bin,"Jumper.exe"),"JUMPER");Link(setup,"Remove JUMPER","--remove");using(RegistryKey k=Registry.CurrentUser.CreateSubKey(Key)){k.SetValue("DisplayName","OBRENEX JUMPER Widget");k.SetValue("DisplayVersion","0.1.0");k.SetValue("Publisher","OBRENEX");k.SetValue("InstallLocation",Bin);k.SetValue("UninstallString","\""+setup+"\" --remove");k.SetValue("NoModify",1);k.SetValue("NoRepair",1);}MessageBox.Show("Installed for this user. Launch JUMPER from the Start menu. No data or provider connection was imported.","OBRENEX JUMPER");}
  /// <summary>
  /// Deletes only the four known files and two shortcuts. A folder is deleted only when empty, so
  /// any other files keep it. DeleteSubKeyTree with false does not throw if the key is already
  /// gone.
  /// </summary>
  static void Remove(){CheckStopped(); if(!Directory.Exists(Bin)){MessageBox.Show("No installation found. Device settings were left unchanged.","OBRENEX JUMPER");return;}SafeDir(Bin);foreach(string f in new[]{"Jumper.exe","JumperSetup.exe","Jumper.exe.config","jumper_inbox.py"}){string p=Path.Combine(Bin,f);if(File.Exists(p)){if(0!=(File.GetAttributes(p)&FileAttributes.ReparsePoint))throw new IOException("Refusing to remove a linked file.");File.Delete(p);}}if(Directory.Exists(Menu)){foreach(string s in new[]{"JUMPER.lnk","Remove JUMPER.lnk"}){string p=Path.Combine(Menu,s);if(File.Exists(p))File.Delete(p);}if(Directory.GetFileSystemEntries(Menu).Length==0)Directory.Delete(Menu);}Registry.CurrentUser.DeleteSubKeyTree(Key,false);if(Directory.GetFileSystemEntries(Bin).Length==0)Directory.Delete(Bin);MessageBox.Show("Removed the application and shortcuts. Device settings remain in "+Path.Combine(Base,"data")+'.',"OBRENEX JUMPER");}
  /// <summary>
  /// Returns false outside Bin, and the caller then removes in-process. Otherwise the temp copy,
  /// which does not run from Bin, gets --remove, confirms with the user and removes in-process.
  /// </summary>
  static bool RelaunchRemoval(){ if(!string.Equals(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),Bin,StringComparison.OrdinalIgnoreCase))return false;string temp=Path.Combine(Path.GetTempPath(),"CyleFenRemove-"+Guid.NewGuid().ToString("N"));SafeDir(temp);string copy=Path.Combine(temp,"JumperSetup.exe");File.Copy(Assembly.GetExecutingAssembly().Location,copy);Process.Start(new ProcessStartInfo(copy,"--remove"){UseShellExecute=false});return true;}
  /// <summary>
  /// A --remove run from Bin only relaunches from temp and exits. The 500 ms pause gives that
  /// launching process time to exit before its file is deleted.
  /// </summary>
  [STAThread] static void Main(string[] args){ Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false); if(args.Length==1&&args[0]=="--remove"&&string.Equals(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),Bin,StringComparison.OrdinalIgnoreCase)){try{RelaunchRemoval();}catch(Exception e){MessageBox.Show(e.Message,"JUMPER removal failed");}return;} if(args.Length==1&&args[0]=="--remove"){ if(MessageBox.Show("Remove JUMPER for this user? Device settings will be preserved.","OBRENEX JUMPER",MessageBoxButtons.YesNo)!=DialogResult.Yes)return; try{Thread.Sleep(500);Remove();}catch(Exception e){MessageBox.Show(e.Message,"JUMPER removal failed");} return; } var f=new Form{Text="OBRENEX JUMPER / per-user setup",Size=new System.Drawing.Size(500,275),StartPosition=FormStartPosition.CenterScreen,BackColor=System.Drawing.Color.FromArgb(244,242,237),Font=new System.Drawing.Font("Segoe UI",11)}; using(var icon=Assembly.GetExecutingAssembly().GetManifestResourceStream("jumper.ico")) if(icon!=null)f.Icon=new System.Drawing.Icon(icon); var l=new Label{Text="JUMPER WIDGET\n\nInstall only for this user. No administrator rights.\nRemove preserves your device settings. Quit JUMPER first.",Dock=DockStyle.Top,AutoSize=false,Height=135,Padding=new Padding(18)}; var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=70,Padding=new Padding(18)}; f.Controls.Add(l);f.Controls.Add(buttons);
   // Each button's handler captures its own name. Remove checks for a running copy, then either
   // hands off to a temp copy and closes the window, or removes in place.
   foreach(string name in new[]{"Install","Remove"}){var b=new Button{Text=name,Width=145,Height=44,FlatStyle=FlatStyle.Flat,BackColor=name=="Install"?System.Drawing.Color.FromArgb(196,244,28):f.BackColor};b.Click+=(_,__)=>{try{ if(name=="Install")Install();else if(MessageBox.Show("Remove app, preserving settings?","OBRENEX JUMPER",MessageBoxButtons.YesNo)==DialogResult.Yes){CheckStopped(); if(RelaunchRemoval())f.Close();else Remove();} }catch(Exception x){MessageBox.Show(x.Message,"JUMPER setup failed");}};buttons.Controls.Add(b);}Application.Run(f);
 }}
}
