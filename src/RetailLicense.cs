namespace Privovik.Pos{using global::System;using global::System.Collections.Generic;using global::System.Configuration;using global::System.Diagnostics;using global::System.Globalization;using global::System.IO;using global::System.Net;using global::System.Security.Cryptography;using global::System.Text;using global::System.Web.Script.Serialization;
/// <summary>
/// The retail licence of this computer. A lease is "base64(terms).base64(signature)": the terms are
/// JSON with device, plan and, unless the plan is one-off, the due date; the signature is RSA-SHA256
/// by Privovik, of whose key only the public half is here.
/// </summary>
internal static class RetailLicense{
const string MakerKey="<RSAKeyValue><Modulus>klUV+a8pccsgH/MIRBJBWPDi12fo4n3biAFIBaof/UzQHqYO5MG0izKPqHcXJRVDxJDMijZF2qXRwcpwxeyYaPhxzJvoCUr0d6D3VYPaiagiQqlSXTIbU7LkKtSxRmshjzFFYQ+t7glcUXlkVxthQynoBZS+WK6cKJTbMinOtq2JW5XMnn6rntSaF5KJGlcyQs0absKCDs1IejxLXmAYDyxTYt0vDr4u4Q09QX2P93zYoNrZOMKnYGb85Z+zCLGARi1pZ+TuEFt7UuTGnujXM1wKZBVCPruRkp/G0w0pZ7AKsxFcUcqx70GAlYPCZ57M6nqlwZDQ3Kpzma0naNpdkw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
const int ReminderDays=5;
internal static readonly string[] PlanLabels={"Monthly subscription","Yearly subscription","One-off licence"};internal static readonly string[] PlanCodes={"monthly","yearly","oneoff"};
/// <summary>
/// The licence portal's address, from the program's appSettings.
/// </summary>
internal static string Portal=ConfigurationManager.AppSettings["LicencePortal"];
static string Folder{get{return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Privovik Biashara");}}
static string LeaseFile{get{return Path.Combine(Folder,"licence.privovik-licence");}}
static string OrderFile{get{return Path.Combine(Folder,"licence-order.json");}}
static string Hex(byte[] bytes){return BitConverter.ToString(bytes).Replace("-","");}
/// <summary>
/// This computer: a hash of its name, so it is the same on every start and differs between
/// computers. Device is its first twelve characters for people to read out.
/// </summary>
internal static readonly string DeviceId=Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("privovik-device|"+Environment.MachineName.ToUpperInvariant()))).Substring(0,32);
internal static string Device{get{return DeviceId.Substring(0,4)+"-"+DeviceId.Substring(4,4)+"-"+DeviceId.Substring(8,4);}}
/// <summary>
/// This installation, made once and kept beside the licence.
/// </summary>
internal static string MerchantId{get{string file=Path.Combine(Folder,"merchant.id");if(!File.Exists(file)){Directory.CreateDirectory(Folder);File.WriteAllText(file,Guid.NewGuid().ToString("N"));}return File.ReadAllText(file).Trim();}}
internal static string NewSecret(){var bytes=new byte[32];using(var r=RandomNumberGenerator.Create()){r.GetBytes(bytes);}return Hex(bytes).ToLowerInvariant();}
internal static string PlanTitle(string code){int i=Array.IndexOf(PlanCodes,code);return i<0?code:PlanLabels[i];}
internal static string StrVal(Dictionary<string,object> values,string key){object v;return values.TryGetValue(key,out v)&&v!=null?Convert.ToString(v,CultureInfo.InvariantCulture):"";}
/// <summary>
/// Refuses anything that is not a lease signed by Privovik for this computer. A one-off plan is
/// permanent; any other carries the day it is paid through.
/// </summary>
static void Verify(string lease,out bool permanent,out DateTime? due){var parts=(lease??"").Trim().Split('.');byte[] terms=null,signature=null;try{if(parts.Length==2){terms=Convert.FromBase64String(parts[0]);signature=Convert.FromBase64String(parts[1]);}}catch(FormatException){terms=null;}
Shop.Require(terms!=null,"This is not a Privovik licence.");bool signed;using(var rsa=new RSACryptoServiceProvider()){rsa.FromXmlString(MakerKey);try{signed=rsa.VerifyData(terms,"SHA256",signature);}catch(CryptographicException){signed=false;}}
Shop.Require(signed,"This licence is not signed by Privovik. Ask Privovik support for a new licence file.");var values=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(Encoding.UTF8.GetString(terms));
Shop.Require(StrVal(values,"device")==DeviceId,"This licence is for another computer. Send Privovik this computer's device details.");permanent=StrVal(values,"plan")=="oneoff";due=null;
if(!permanent){due=DateTime.Parse(StrVal(values,"due"),CultureInfo.InvariantCulture,DateTimeStyles.RoundtripKind);}}
/// <summary>
/// Due on day D, a licence is overdue from D+1 and stops working on D+2.
/// </summary>
static bool Current(bool permanent,DateTime? due){return permanent||DateTime.Today<=((DateTime)due).ToLocalTime().Date.AddDays(1);}
internal static bool Status(out bool permanent,out DateTime? due){permanent=false;due=null;if(!File.Exists(LeaseFile)){return false;}try{Verify(File.ReadAllText(LeaseFile),out permanent,out due);}catch(InvalidOperationException){permanent=false;due=null;return false;}return Current(permanent,due);}
internal static bool Active(){bool permanent;DateTime? due;return Status(out permanent,out due);}
/// <summary>
/// Keeps a lease for this computer only once it verifies and is still current.
/// </summary>
internal static void Activate(string lease){bool permanent;DateTime? due;Verify(lease,out permanent,out due);Shop.Require(Current(permanent,due),"This licence has expired. Renew it to activate this computer.");Directory.CreateDirectory(Folder);File.WriteAllText(LeaseFile,lease.Trim());}
/// <summary>
/// Null unless a paid-through licence is due within five days or is in its grace days.
/// </summary>
internal static string CheckRenewalReminder(DateTime today){bool permanent;DateTime? due;if(!Status(out permanent,out due)||permanent){return null;}DateTime paid=((DateTime)due).ToLocalTime().Date;int left=(paid-today.Date).Days;if(left>ReminderDays){return null;}
Func<DateTime,string> day=d=>d.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture);return left>=0?"Your AldaRo licence is paid through "+day(paid)+".":"Your AldaRo licence was due on "+day(paid)+". The till locks on "+day(paid.AddDays(2))+".";}
internal static Dictionary<string,object> LoadOrder(){return File.Exists(OrderFile)?new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(File.ReadAllText(OrderFile)):null;}
internal static void SaveOrder(Dictionary<string,object> order){Directory.CreateDirectory(Folder);File.WriteAllText(OrderFile,new JavaScriptSerializer().Serialize(order));}
internal static void ClearOrder(){File.Delete(OrderFile);}
static string Read(WebResponse response){using(var reader=new StreamReader(response.GetResponseStream(),Encoding.UTF8)){return reader.ReadToEnd();}}
/// <summary>
/// Posts the request as JSON with the order secret. No answer, an unreadable one or one carrying
/// an error becomes an exception with the text the screen shows.
/// </summary>
internal static Dictionary<string,object> CallPortal(string secret,Dictionary<string,object> request){var json=new JavaScriptSerializer();var web=(HttpWebRequest)WebRequest.Create(Portal);web.Method="POST";web.ContentType="application/json";web.Timeout=20000;web.Headers["X-Order-Secret"]=secret;string answer;
try{var body=Encoding.UTF8.GetBytes(json.Serialize(request));using(var s=web.GetRequestStream()){s.Write(body,0,body.Length);}using(var r=web.GetResponse()){answer=Read(r);}}catch(WebException e) when(e.Response!=null){using(e.Response){answer=Read(e.Response);}}catch(WebException){throw new InvalidOperationException("The Privovik licence portal cannot be reached. Check the internet connection, or use Open licence file.");}
Dictionary<string,object> reply=null;try{reply=json.Deserialize<Dictionary<string,object>>(answer);}catch(ArgumentException){}catch(InvalidOperationException){}
Shop.Require(reply!=null,"The licence portal sent an answer AldaRo cannot read.");Shop.Require(StrVal(reply,"error")=="",StrVal(reply,"error"));return reply;}
/// <summary>
/// Opens an invoice or payment receipt from the portal in the browser, from a temporary file
/// named after name.
/// </summary>
internal static void OpenHtmlDocument(string html,string name){Shop.Require(html!="","The licence portal sent no document.");string path=Path.Combine(Path.GetTempPath(),string.Concat(name.Split(Path.GetInvalidFileNameChars()))+".html");File.WriteAllText(path,html);Process.Start(new ProcessStartInfo(path){UseShellExecute=true});}
}}
