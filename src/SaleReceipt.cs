namespace Privovik.Pos{using global::System;using global::System.Collections.Generic;using global::System.Text;
/// <summary>
/// One completed sale as the customer gets it. Amounts are in cents; cash given is "" for M-Pesa,
/// so only a cash sale shows cash given and change.
/// </summary>
internal sealed class SaleReceipt{
internal const int Width=40;internal readonly string ShopName,Logo,Sold,Method,Phone,Location;internal readonly long Id,Total;internal readonly long? CashGiven;internal readonly List<string[]> Lines;
internal SaleReceipt(string shopName,string logo,long id,string[] sale,List<string[]> lines){ShopName=shopName;Logo=logo;Id=id;Sold=sale[0];Method=sale[1];Total=long.Parse(sale[2]);Phone=sale[3];Location=sale[4];CashGiven=sale[5]==""?(long?)null:long.Parse(sale[5]);Lines=lines;}
/// <summary>
/// "MW-" and the id padded to six digits, so 42 shows as MW-000042.
/// </summary>
internal string Reference{get{return "MW-"+Id.ToString("D6");}}
static string Centre(string text){return text.Length>=Width?text:new string(' ',(Width-text.Length)/2)+text;}
/// <summary>
/// The amount sits at the right edge; a label too long for the line puts it on a line of its own.
/// </summary>
static string Pair(string label,string amount){int gap=Width-label.Length-amount.Length;return gap>=1?label+new string(' ',gap)+amount:label+"\n"+new string(' ',Math.Max(0,Width-amount.Length))+amount;}
/// <summary>
/// The receipt as 40-column text: header, lines with quantity, unit price and subtotal, total,
/// payment and the Privovik footer. Preview, print, copy and WhatsApp all use it.
/// </summary>
internal string PlainText(){var rule=new string('-',Width);var t=new StringBuilder();t.AppendLine(Centre(ShopName));if(Phone!=""){t.AppendLine(Centre("Tel "+Phone));}if(Location!=""){t.AppendLine(Centre(Location));}
t.AppendLine(rule).AppendLine("Receipt "+Reference).AppendLine(DateTimeOffset.Parse(Sold).ToString("dd MMM yyyy HH:mm",System.Globalization.CultureInfo.InvariantCulture)).AppendLine(rule);
foreach(var line in Lines){long qty=long.Parse(line[1]),price=long.Parse(line[2]);t.AppendLine(line[0]).AppendLine(Pair("  "+qty+" x "+Shop.Money(price),Shop.Money(qty*price)));}
t.AppendLine(rule).AppendLine(Pair("TOTAL","KSh "+Shop.Money(Total))).AppendLine(Pair("Paid by",Method));
if(CashGiven.HasValue){t.AppendLine(Pair("Cash given",Shop.Money(CashGiven.Value))).AppendLine(Pair("Change",Shop.Money(CashGiven.Value-Total)));}
return t.AppendLine(rule).AppendLine(Centre("Thank you for your custom")).Append(Centre("Privovik Biashara POS · AldaRo")).ToString();}
}}
