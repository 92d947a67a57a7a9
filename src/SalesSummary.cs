namespace Privovik.Pos{using global::System;using global::System.Collections.Generic;using global::System.Globalization;using global::System.IO;using global::System.Linq;
/// <summary>
/// Sales over the days that end on day. A sale falls on the day its sold text begins with, as the
/// trading strip counts today's sales.
/// </summary>
internal sealed class SalesSummary{
internal readonly DateTime Start,End;internal readonly long Total,Cash,Mobile,Receipts;internal readonly List<string[]> Items;
/// <summary>
/// days is 1, 7 or 30. A daily summary may pick any one of the 30 days ending today; weekly and
/// monthly end on day, which is today.
/// </summary>
internal SalesSummary(Shop shop,int days,DateTime day,DateTime today){End=day.Date;Start=End.AddDays(1-days);Shop.Require(End<=today.Date&&End>today.Date.AddDays(-30),"Choose a day within the last 30 days.");string from=Iso(Start),to=Iso(End);
var t=shop.Db.Run("SELECT COALESCE(SUM(total),0),COALESCE(SUM(CASE WHEN method='Cash' THEN total END),0),COALESCE(SUM(CASE WHEN method='M-Pesa' THEN total END),0),COUNT(*) FROM sale WHERE substr(sold,1,10) BETWEEN ? AND ?",from,to)[0];Total=long.Parse(t[0]);Cash=long.Parse(t[1]);Mobile=long.Parse(t[2]);Receipts=long.Parse(t[3]);
Items=shop.Db.Run("SELECT line.name,SUM(qty),SUM(qty*line.price) FROM line JOIN sale ON sale.id=line.sale_id WHERE substr(sold,1,10) BETWEEN ? AND ? GROUP BY line.name ORDER BY 3 DESC,1",from,to);}
internal static string Iso(DateTime day){return day.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture);}
/// <summary>
/// A value holding a comma, a quote or a line break is quoted, with its quotes doubled.
/// </summary>
static string Csv(params string[] values){return string.Join(",",values.Select(v=>v.IndexOfAny(new[]{',','"','\n','\r'})<0?v:"\""+v.Replace("\"","\"\"")+"\""));}
static string Ksh(long cents){return Shop.Money(cents).Replace(",","");}
/// <summary>
/// The item rows under the grid's headings, then the period and its totals. Amounts are plain KSh
/// with no thousands separator, so a spreadsheet reads them as numbers.
/// </summary>
internal void Save(string path){var rows=new List<string>{Csv("Item","Quantity sold","Sales (KSh)")};rows.AddRange(Items.Select(i=>Csv(i[0],i[1],Ksh(long.Parse(i[2])))));
rows.AddRange(new[]{"",Csv("Period",Iso(Start),Iso(End)),Csv("Receipts",Receipts.ToString(CultureInfo.InvariantCulture)),Csv("Sales (KSh)",Ksh(Total)),Csv("Cash (KSh)",Ksh(Cash)),Csv("M-Pesa (KSh)",Ksh(Mobile))});File.WriteAllLines(path,rows);}
}}
