/*
 * Starts the till in demo or retail mode, keeps one instance per mode, seeds a missing demo store,
 * then runs the Till form over the Shop.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace Privovik.Pos{
 internal static class Program{
  [STAThread]static void Main(string[] args){
   Brand.EnableCrispDpi();Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
   // The mutex lives for the whole run, so a second launch in the same mode exits, while demo and
   // retail use separate names.
   try{var demo=args.Length==1&&args[0]=="--demo";bool created;using(new System.Threading.Mutex(true,demo?@"Local\PrivovikBiasharaDemoTill":@"Local\PrivovikBiasharaRetailTill",out created)){if(!created){MessageBox.Show("The Privovik till is already open.","AldaRo");return;}
     var appData=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Privovik Biashara",demo?"Demo Retail":"Retail");Directory.CreateDirectory(appData);var store=Path.Combine(appData,"shop.sqlite");
     // Seeding goes through a temp copy that is moved in only once it opens as configured, so a
     // failure leaves no half-made store.
     if(demo&&!File.Exists(store)){var temp=Path.Combine(appData,Guid.NewGuid().ToString("N")+".tmp");try{File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Baraka-Demo.privovik"),temp);using(var check=new Shop(temp,false))if(!check.Configured)throw new IOException("Demo data unavailable.");File.Move(temp,store);}finally{if(File.Exists(temp))File.Delete(temp);}}
    using(var shop=new Shop(store,demo))using(var till=new Till(shop))Application.Run(till);}
   }catch(Exception ex){MessageBox.Show(ex.Message,"AldaRo",MessageBoxButtons.OK,MessageBoxIcon.Hand);}
 }
}
}
