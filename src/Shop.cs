/*
 * Keeps a single shop's point-of-sale data in a versioned SQLite file: the shop record with hashed
 * owner and cashier PINs, products and stock, shifts, a persisted basket and completed sales with
 * their lines and receipt details. Opening a file runs Initialize, which creates the schema on an
 * empty file, steps older files up to Schema, taking a safety backup first when a shop already
 * exists, and then adds later columns and tables that are absent. Most writes run inside Db.Atomic
 * and check their rules with Require, which throws InvalidOperationException with a message meant
 * for the user. Amounts are held as whole cents, and timestamps as round-trip local time strings.
 */
namespace Privovik.Pos{using global::System;using global::System.IO;using global::System.Runtime.InteropServices;using global::System.Security.Cryptography;using global::System.Collections.Generic;using global::System.Text;using global::System.Text.RegularExpressions;using global::System.Globalization;
internal sealed class Shop:IDisposable{
internal const int Schema=4;internal const int AppId=1314214485;
/// <summary>
/// Shop owns Db and releases it in Dispose. The demo flag relaxes the rule that the two PINs differ
/// and turns on the demo PIN handling.
/// </summary>
internal const int MaxProducts=1000;internal readonly Database Db;private readonly bool demo;internal bool IsDemo{get{return demo;}}
[DllImport("bcrypt.dll",CharSet=CharSet.Unicode)]static extern int BCryptOpenAlgorithmProvider(out IntPtr handle,string algorithm,string implementation,uint flags);
[DllImport("bcrypt.dll")]static extern int BCryptDeriveKeyPBKDF2(IntPtr handle,byte[]password,int passwordSize,byte[]salt,int saltSize,ulong iterations,[Out]byte[]output,int outputSize,uint flags);
[DllImport("bcrypt.dll")]static extern int BCryptCloseAlgorithmProvider(IntPtr handle,uint flags);
/// <summary>
/// If setup or migration throws, the database is disposed before the exception is rethrown, so a
/// failed open leaves no handle behind.
/// </summary>
internal Shop(string path,bool demo=false){this.demo=demo;Db=new Database(path,false);try{Initialize();if(demo&&Configured){UpgradeDemoPins();}}catch{Db.Dispose();throw;}}
internal static void Require(bool ok,string message){if(!ok){throw new InvalidOperationException(message);}}
internal static string Now(){return DateTimeOffset.Now.ToString("o");}
/// <summary>
/// Parses text such as "12.5" to 1250 cents. "12.345" fails because rounding to two places changes
/// it. Signs are not allowed, so negative input is rejected. The largest value, 999999999, becomes
/// 99999999900 cents.
/// </summary>
internal static long Amount(string text){decimal value;Require(decimal.TryParse(text.Trim(),NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out value)&&value>=0m&&value<=999999999m&&decimal.Round(value,2)==value,"Enter a KSh amount with up to two decimal places.");return decimal.ToInt64(value*100m);}    
internal static string Money(string cents){return Money(long.Parse(cents));}
/// <summary>
/// Formats cents with grouping and two decimals, so 123456 becomes "1,234.56".
/// </summary>
internal static string Money(long cents){return ((decimal)cents/100).ToString("N2",CultureInfo.InvariantCulture);}
/// <summary>
/// Accepts a file only if its application id matches, its user_version is between 1 and Schema,
/// integrity_check returns "ok" and there are no foreign key violations.
/// </summary>
static void CheckFile(Database d){Require(d.One("PRAGMA application_id")==AppId.ToString(),"This file is not a Privovik POS database.");int v=int.Parse(d.One("PRAGMA user_version"));Require(v>=1&&v<=Schema,"This database requires a different Privovik release.");Require(d.One("PRAGMA integrity_check")=="ok"&&d.Run("PRAGMA foreign_key_check").Count==0,"Database integrity check failed.");}
private void Initialize(){int v=int.Parse(Db.One("PRAGMA user_version"));
// An empty file with user_version 0 is given the version 1 schema in one step. The unique index on
// the constant expression (1), limited to rows where closed is null, allows at most one open
// shift.
if(v==0){Require(Db.One("SELECT COUNT(*) FROM sqlite_master")=="0","Choose an empty database location.");Db.Atomic(()=>{Db.Run("PRAGMA application_id="+AppId);Db.Run("CREATE TABLE shop(id TEXT PRIMARY KEY,name TEXT NOT NULL,owner_pin TEXT NOT NULL,cashier_pin TEXT NOT NULL)");Db.Run("CREATE TABLE product(id INTEGER PRIMARY KEY,name TEXT COLLATE NOCASE UNIQUE NOT NULL,kind TEXT NOT NULL CHECK(kind IN ('Goods','Service')),price INTEGER NOT NULL CHECK(price>=0),stock INTEGER NOT NULL CHECK(stock>=0))");Db.Run("CREATE TABLE shift(id INTEGER PRIMARY KEY,opened TEXT NOT NULL,opening INTEGER NOT NULL,closed TEXT,counted INTEGER)");Db.Run("CREATE UNIQUE INDEX one_open_shift ON shift((1)) WHERE closed IS NULL");Db.Run("CREATE TABLE sale(id INTEGER PRIMARY KEY,attempt TEXT UNIQUE NOT NULL,shift_id INTEGER NOT NULL REFERENCES shift(id),sold TEXT NOT NULL,method TEXT NOT NULL CHECK(method IN ('Cash','M-Pesa')),total INTEGER NOT NULL)");Db.Run("CREATE TABLE line(sale_id INTEGER NOT NULL REFERENCES sale(id),product_id INTEGER NOT NULL REFERENCES product(id),name TEXT NOT NULL,qty INTEGER NOT NULL CHECK(qty>0),price INTEGER NOT NULL,PRIMARY KEY(sale_id,product_id))");Db.Run("CREATE TABLE stock_receipt(id INTEGER PRIMARY KEY,product_id INTEGER NOT NULL REFERENCES product(id),qty INTEGER NOT NULL,received TEXT NOT NULL)");Db.Run("PRAGMA user_version=1");});v=1;}
Require(Db.One("PRAGMA application_id")==AppId.ToString()&&v<=Schema&&v>=1,"This database requires a different Privovik release.");
// A pre-upgrade backup is taken only when a shop row exists, so a newly created file is upgraded
// without one.
if(v<Schema && Db.One("SELECT COUNT(*) FROM shop")!="0"){Backup(SafetyPath("pre-upgrade"));}
// v is not updated after this step. A version 1 file therefore also meets v<3 and v<Schema below,
// and passes through every later step in one open.
if(v==1){Db.Atomic(()=>{Db.Run("CREATE TABLE edition(id INTEGER PRIMARY KEY CHECK(id=1),name TEXT NOT NULL)");Db.Run("INSERT INTO edition VALUES(1,'Mwanzo')");Db.Run("CREATE TABLE edition_history(id INTEGER PRIMARY KEY,previous TEXT NOT NULL,current TEXT NOT NULL,changed TEXT NOT NULL)");Db.Run("PRAGMA user_version=2");});}
// A file whose edition was changed by ApplyEditionUpgrade is rejected here.
Require(Db.One("SELECT name FROM edition WHERE id=1")=="Mwanzo","Open this shop with its upgraded Privovik edition.");
if(v<3){Db.Atomic(()=>{Db.Run("CREATE TABLE draft(product_id INTEGER PRIMARY KEY REFERENCES product(id),qty INTEGER NOT NULL CHECK(qty>0))");Db.Run("CREATE TABLE preferences(key TEXT PRIMARY KEY,value TEXT NOT NULL)");Db.Run("PRAGMA user_version=3");});}
if(v<Schema){Db.Atomic(()=>{Db.Run("CREATE TABLE receipt_details(sale_id INTEGER PRIMARY KEY REFERENCES sale(id),phone TEXT NOT NULL,location TEXT NOT NULL,cash_given INTEGER CHECK(cash_given>=0))");Db.Run("PRAGMA user_version="+Schema);});}
EnsureUpgrades();}
void EnsureUpgrades(){Db.Run("CREATE TABLE IF NOT EXISTS barcode(product_id INTEGER PRIMARY KEY REFERENCES product(id) ON DELETE CASCADE, code TEXT COLLATE NOCASE UNIQUE NOT NULL)");bool cost=false,lcost=false;foreach(var c in Db.Run("PRAGMA table_info(product)")){if(c[1].Equals("cost",StringComparison.OrdinalIgnoreCase))cost=true;}
foreach(var c in Db.Run("PRAGMA table_info(line)")){if(c[1].Equals("cost",StringComparison.OrdinalIgnoreCase))lcost=true;}
if(!cost)Db.Run("ALTER TABLE product ADD COLUMN cost INTEGER NOT NULL DEFAULT 0");if(!lcost)Db.Run("ALTER TABLE line ADD COLUMN cost INTEGER NOT NULL DEFAULT 0");}
/// <summary>
/// An empty code after trimming removes the product's barcode. Otherwise the code may not belong to
/// a different product. Because code uses NOCASE, "abc" conflicts with "ABC". INSERT OR REPLACE on
/// the product_id key replaces the product's previous code.
/// </summary>
internal void SaveBarcode(long productId,string raw){string code=(raw??"").Trim();Require(code.Length<=64,"Barcode is too long.");Db.Atomic(()=>{
if(code==""){Db.Run("DELETE FROM barcode WHERE product_id=?",productId);return;}
Require(Db.One("SELECT product_id FROM barcode WHERE code=? AND product_id<>?",code,productId)=="","That barcode is already assigned to another item.");Db.Run("INSERT OR REPLACE INTO barcode(product_id,code) VALUES(?,?)",productId,code);});}
/// <summary>
/// Builds a name in the database's folder from the tag, a local timestamp to the second and six hex
/// characters of a new GUID, so two safety copies made in the same second get different names.
/// </summary>
internal string SafetyPath(string tag){return Path.Combine(Path.GetDirectoryName(Db.PathName),tag+"-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+"-"+Guid.NewGuid().ToString("N").Substring(0,6)+".privovik");}
/// <summary>
/// CreateNew claims the filename before the copy. If copying or verification fails, the partial
/// file is deleted and the error is rethrown.
/// </summary>
internal void Backup(string path){Require(!File.Exists(path),"Choose a new backup filename.");using(File.Open(path,FileMode.CreateNew,FileAccess.Write,FileShare.None)){}
try{using(var d=new Database(path,false)){Db.CopyTo(d);CheckFile(d);}}catch{File.Delete(path);throw;}}
/// <summary>
/// The backup must pass CheckFile and carry a shop id. When this file is already configured, that
/// id must equal the current shop's id.
/// </summary>
internal void Restore(string path){Require(!String.Equals(Path.GetFullPath(path),Db.PathName,StringComparison.OrdinalIgnoreCase),"Choose a backup file.");using(var b=new Database(path,true)){CheckFile(b);
string backupId=b.One("SELECT id FROM shop");Require(backupId!=""&&(!Configured||backupId==Db.One("SELECT id FROM shop")),"Choose a backup for this merchant.");
if(int.Parse(b.One("PRAGMA user_version"))>=2){Require(b.One("SELECT name FROM edition WHERE id=1")=="Mwanzo","Open this backup with its upgraded edition.");}
// The current data is saved before being overwritten. If the copy or the Initialize that follows
// fails, that saved copy is written back before the error is rethrown. Initialize brings an older
// backup up to the current schema.
string safety=SafetyPath("pre-restore");Backup(safety);
try{b.CopyTo(Db);Initialize();}catch{using(var backup=new Database(safety,true)){backup.CopyTo(Db);}throw;}}}
/// <summary>
/// The backup is taken before the transaction starts. If the edition already equals next, nothing
/// is done, so repeating the call is harmless. installModules runs inside the same Atomic block as
/// the edition change and the history row.
/// </summary>
internal void ApplyEditionUpgrade(string expected,string next,Action<Database> installModules){Require(!string.IsNullOrWhiteSpace(next)&&installModules!=null,"Incomplete edition upgrade.");Backup(SafetyPath("pre-edition"));Db.Atomic(()=>{string current=Db.One("SELECT name FROM edition WHERE id=1");if(current==next)return;Require(current==expected,"Edition changed. Reopen the shop.");installModules(Db);Db.Run("UPDATE edition SET name=? WHERE id=1",next);Db.Run("INSERT INTO edition_history(previous,current,changed) VALUES(?,?,?)",current,next,Now());});}
/// <summary>
/// True only when exactly one shop row exists.
/// </summary>
internal bool Configured{get{return Db.One("SELECT COUNT(*) FROM shop")=="1";}}
internal string Name{get{return Db.One("SELECT name FROM shop");}}
/// <summary>
/// Callers here treat an empty value as unset; for example, draftAttempt is cleared by storing an
/// empty string.
/// </summary>
internal string Setting(string key){return Db.One("SELECT value FROM preferences WHERE key=?",key);}
internal void Set(string key,string value){Db.Run("INSERT OR REPLACE INTO preferences VALUES(?,?)",key,value);}
internal void SaveShopDetails(string phone,string location){phone=phone.Trim();location=location.Trim();Require(phone.Length<=40&&location.Length<=120,"Use up to 40 characters for phone and 120 for location.");Db.Atomic(()=>{Set("shop_phone",phone);Set("shop_location",location);});}
/// <summary>
/// Turns the persisted draft into a map from product id to quantity, ordered by product id.
/// </summary>
internal SortedDictionary<long,int> Cart(){var cart=new SortedDictionary<long,int>();foreach(var row in Db.Run("SELECT product_id,qty FROM draft")){cart.Add(long.Parse(row[0]),int.Parse(row[1]));}return cart;}
internal void ChangeCart(long id,int quantity){Require(OpenShift!="","Open a shift before adding items.");
// A quantity of zero or less removes the item. Goods must have enough stock, while services skip
// the stock check. Every change stores a fresh draftAttempt token. Checkout treats a repeated
// attempt as the same sale, so a token that changes with each edit keeps an edited basket from
// matching an earlier sale.
Db.Atomic(()=>{if(quantity<=0){Db.Run("DELETE FROM draft WHERE product_id=?",id);}else{var p=Db.Run("SELECT kind,stock FROM product WHERE id=?",id)[0];Require(p[0]=="Service"||long.Parse(p[1])>=quantity,"The quantity exceeds available stock.");Db.Run("INSERT OR REPLACE INTO draft VALUES(?,?)",id,quantity);}Set("draftAttempt",Guid.NewGuid().ToString("N"));});}
internal void ClearCart(){Require(OpenShift!="","Open a shift before changing the basket.");Db.Atomic(()=>{Db.Run("DELETE FROM draft");Set("draftAttempt","");});}
/// <summary>
/// Derives 32 bytes with PBKDF2-SHA1 and 120,000 iterations through Windows CNG. If bcrypt.dll is
/// missing or the derivation returns nonzero, it falls back to Rfc2898DeriveBytes, which defaults
/// to HMAC-SHA1. Both byte arrays are cleared in the finally block.
/// </summary>
static string Hash(string pin,byte[] salt){IntPtr h=IntPtr.Zero;bool cng;try{cng=BCryptOpenAlgorithmProvider(out h,"SHA1",null,8)==0;}catch(DllNotFoundException){cng=false;}if(cng){var p=Encoding.UTF8.GetBytes(pin);var o=new byte[32];try{if(BCryptDeriveKeyPBKDF2(h,p,p.Length,salt,salt.Length,120000,o,o.Length,0)==0){return Convert.ToBase64String(o);}}finally{Array.Clear(p,0,p.Length);Array.Clear(o,0,o.Length);BCryptCloseAlgorithmProvider(h,0);}}using(var d=new Rfc2898DeriveBytes(pin,salt,120000)){return Convert.ToBase64String(d.GetBytes(32));}}
/// <summary>
/// Stores the value as "salt.hash", with a new random 16-byte salt each time. Base64 never contains
/// '.', so MatchesPin can split the value into exactly two parts.
/// </summary>
static string Protect(string pin){byte[] s=new byte[16];using(var r=RandomNumberGenerator.Create()){r.GetBytes(s);}return Convert.ToBase64String(s)+"."+Hash(pin,s);}    
/// <summary>
/// PINs must be 4 to 8 ASCII digits, and they must differ unless this is a demo. The shop gets a
/// new GUID as its id, and Restore later uses that id to match backups.
/// </summary>
internal void Setup(string name,string owner,string cashier){Require(!Configured&&name.Trim().Length>0&&name.Trim().Length<=80,"Enter a shop name of 1–80 characters.");Require(Regex.IsMatch(owner,@"\A[0-9]{4,8}\z")&&Regex.IsMatch(cashier,@"\A[0-9]{4,8}\z")&&(demo||owner!=cashier),"Choose two different PINs of 4–8 digits.");Db.Run("INSERT INTO shop VALUES(?,?,?,?)",Guid.NewGuid().ToString("N"),name.Trim(),Protect(owner),Protect(cashier));}
/// <summary>
/// Runs once per file, guarded by the demo_pin_defaults setting. If both stored PINs still match
/// the two fixed values checked here, both are replaced by one shared fixed PIN. The flag is set
/// either way.
/// </summary>
void UpgradeDemoPins(){if(Setting("demo_pin_defaults")=="1"){return;}Db.Atomic(()=>{
if(Login(true,"4286")&&Login(false,"1739")){Db.Run("UPDATE shop SET owner_pin=?, cashier_pin=?",Protect("1234"),Protect("1234"));}
Set("demo_pin_defaults","1");});}
/// <summary>
/// Only the current owner PIN can authorise a change. Outside demo mode, the new PIN may not match
/// the other account's PIN. In demo mode the flag is set so that UpgradeDemoPins will not overwrite
/// the chosen PIN.
/// </summary>
internal void ChangePin(string ownerPin,bool changeOwner,string replacement){Db.Atomic(()=>{Require(Login(true,ownerPin),"Enter the current owner PIN.");Require(Regex.IsMatch(replacement,@"\A[0-9]{4,8}\z"),"Use 4–8 digits for the new PIN.");Require(demo||!Login(!changeOwner,replacement),"Choose a different PIN for each account.");Db.Run(changeOwner?"UPDATE shop SET owner_pin=?":"UPDATE shop SET cashier_pin=?",Protect(replacement));if(demo){Set("demo_pin_defaults","1");}});}
internal bool Login(bool owner,string pin){return MatchesPin(StoredPin(owner),pin);}
internal string StoredPin(bool owner){return Db.One(owner?"SELECT owner_pin FROM shop":"SELECT cashier_pin FROM shop");}
/// <summary>
/// An empty or malformed stored value does not split into two parts and so never matches.
/// </summary>
internal static bool MatchesPin(string stored,string pin){string[] p=stored.Split('.');return p.Length==2&&Hash(pin,Convert.FromBase64String(p[0]))==p[1];}
/// <summary>
/// A service always gets stock 0, whatever stock is passed in. The product limit is checked inside
/// the transaction, so the count and the insert are seen together.
/// </summary>
internal void AddProduct(string name,string kind,long price,int stock,long cost=0){name=name.Trim();Require((name.Length>0&&name.Length<=100&&(kind=="Goods"||kind=="Service")&&price>0&&stock>=0&&cost>=0),"Enter a name, a positive price and valid stock.");Db.Atomic(()=>{
Require(int.Parse(Db.One("SELECT COUNT(*) FROM product"))<MaxProducts,"Mwanzo supports up to 1,000 products and services.");
Db.Run("INSERT INTO product(name,kind,price,stock,cost) VALUES(?,?,?,?,?)",name,kind,price,kind=="Goods"?stock:0,cost);
// last_insert_rowid() refers to the product row inserted just above, so the opening stock is
// recorded as a receipt for that product.
if(kind=="Goods"&&stock>0){Db.Run("INSERT INTO stock_receipt(product_id,qty,received) VALUES(last_insert_rowid(),?,?)",stock,Now());}});}    
internal void Receive(long id,int qty){Require(qty>0,"Enter a positive quantity.");Db.Atomic(()=>{
Require(Db.One("SELECT kind FROM product WHERE id=?",id)=="Goods","Select a stock item.");
Db.Run("UPDATE product SET stock=stock+? WHERE id=?",qty,id);Db.Run("INSERT INTO stock_receipt(product_id,qty,received) VALUES(?,?,?)",id,qty,Now());});}
internal string OpenShift{get{return Db.One("SELECT id FROM shift WHERE closed IS NULL");} }
/// <summary>
/// The partial unique index created in the schema also refuses a second open shift.
/// </summary>
internal void Start(long opening){Require(opening>=0&&OpenShift=="","A shift is already open or the opening float is invalid.");Db.Run("INSERT INTO shift(opened,opening) VALUES(?,?)",Now(),opening);}   
/// <summary>
/// A sale with the same attempt as an earlier one returns that sale's receipt id. This check comes
/// before the shift and cart checks, so a retry still succeeds after the basket has been cleared.
/// </summary>
internal long Checkout(string attempt,SortedDictionary<long,int> cart,string method,long? cashGiven=null){Require(!string.IsNullOrEmpty(attempt)&&(method=="Cash"||method=="M-Pesa"),"Choose cash or manually confirmed M-Pesa.");long receipt=0;Db.Atomic(()=>{
string existing=Db.One("SELECT id FROM sale WHERE attempt=?",attempt);if(existing!=""){receipt=long.Parse(existing);return;}
string shift=OpenShift;Require(shift!=""&&cart.Count>0,"Open a shift and add an item.");
// The sale is inserted with total 0 to obtain its id for the line rows, and the total is written
// once every line has been added.
Db.Run("INSERT INTO sale(attempt,shift_id,sold,method,total) VALUES(?,?,?,?,0)",attempt,shift,Now(),method);receipt=long.Parse(Db.One("SELECT last_insert_rowid()"));long total=0;
foreach(var item in cart){var rows=Db.Run("SELECT name,kind,price,stock,coalesce(cost,0) FROM product WHERE id=?",item.Key);Require(rows.Count==1&&item.Value>0,"Invalid cart item.");var p=rows[0];long price=long.Parse(p[2]),cost=long.Parse(p[4]);
if(p[1]=="Goods"){Require(long.Parse(p[3])>=item.Value,"Insufficient stock for "+p[0]+".");Db.Run("UPDATE product SET stock=stock-? WHERE id=?",item.Value,item.Key);}
// Name, price and cost are copied into each line, so later product edits do not change past sales.
// checked arithmetic makes an overflowing total throw, which aborts the Atomic block.
total=checked(total+price*item.Value);Db.Run("INSERT INTO line(sale_id,product_id,name,qty,price,cost) VALUES(?,?,?,?,?,?)",receipt,item.Key,p[0],item.Value,price,cost);}
// Example: lines of 2×15000 and 1×5000 give a total of 35000. A cash sale with 40000 given stores
// 40000, and a cash sale with no amount stores the total. An M-Pesa sale must pass null and stores
// NULL.
Db.Run("UPDATE sale SET total=? WHERE id=?",total,receipt);Require(method=="Cash"||!cashGiven.HasValue,"Cash given applies only to cash sales.");long given=cashGiven??total;Require(given>=total,"Cash given is less than the sale total.");
Db.Run("INSERT INTO receipt_details VALUES(?,?,?,CASE WHEN ?='Cash' THEN ? ELSE NULL END)",receipt,Setting("shop_phone"),Setting("shop_location"),method,given);Db.Run("DELETE FROM draft");Set("draftAttempt","");});return receipt;}
/// <summary>
/// Returns opening, cash total, M-Pesa total, counted and closed. The LEFT JOIN with COALESCE gives
/// zero totals for a shift with no sales.
/// </summary>
internal string[] Totals(string shift){return Db.Run("SELECT opening,COALESCE(SUM(CASE WHEN method='Cash' THEN total END),0),COALESCE(SUM(CASE WHEN method='M-Pesa' THEN total END),0),counted,closed FROM shift LEFT JOIN sale ON shift.id=sale.shift_id WHERE shift.id=? GROUP BY shift.id",shift)[0];}
/// <summary>
/// A shift cannot close while the basket still holds items.
/// </summary>
internal void Close(long counted){Db.Atomic(()=>{string shift=OpenShift;Require(shift!=""&&counted>=0,"Open a shift before closing.");Require(Db.One("SELECT COUNT(*) FROM draft")=="0","Finish or clear the current sale before closing the shift.");Db.Run("UPDATE shift SET counted=?,closed=? WHERE id=?",counted,Now(),shift);});}
/// <summary>
/// The LEFT JOIN still finds sales that have no receipt_details row; lines are read in product id
/// order.
/// </summary>
internal SaleReceipt ReadReceipt(long id){var sales=Db.Run("SELECT sold,method,total,phone,location,cash_given FROM sale LEFT JOIN receipt_details ON sale_id=sale.id WHERE sale.id=?",id);Require(sales.Count==1,"Receipt not found.");
return new SaleReceipt(Name,Setting("merchant_logo"),id,sales[0],Db.Run("SELECT name,qty,price FROM line WHERE sale_id=? ORDER BY product_id",id));}
internal string Receipt(long id){return ReadReceipt(id).PlainText();}
public void Dispose(){Db.Dispose();}
internal sealed class Account{internal readonly bool IsOwner;internal Account(bool owner){IsOwner=owner;}public override string ToString(){return IsOwner?"Owner":"Cashier";}}
/// <summary>
/// The comparisons return "1" or "0". The cashier account is yielded before the owner, and each
/// only when its stored PIN is non-empty. With no shop row, nothing is yielded.
/// </summary>
internal IEnumerable<Account> LoginAccounts(){var rows=Db.Run("SELECT cashier_pin <> '',owner_pin <> '' FROM shop");if(rows.Count==0){yield break;}if(rows[0][0]=="1"){yield return new Account(false);}if(rows[0][1]=="1"){yield return new Account(true);}}
}}
