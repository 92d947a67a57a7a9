namespace Privovik.Pos{using global::System;using global::System.Collections.Generic;using global::System.Globalization;using global::System.IO;using global::System.Text;using global::Microsoft.Data.Sqlite;
/// <summary>
/// One SQLite file. Pooling is off, so Dispose releases the file at once.
/// </summary>
internal sealed class Database:IDisposable{
readonly SqliteConnection c;SqliteTransaction tx;internal readonly string PathName;
/// <summary>
/// readOnly only reads an existing file; otherwise a missing file is created.
/// </summary>
internal Database(string path,bool readOnly){PathName=Path.GetFullPath(path);c=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=PathName,Mode=readOnly?SqliteOpenMode.ReadOnly:SqliteOpenMode.ReadWriteCreate,Pooling=false}.ToString());c.Open();}
/// <summary>
/// NULL and numbers become text the same way on every machine: NULL is "" and numbers use the
/// invariant culture.
/// </summary>
static string Text(object v){return v==null||v is DBNull?"":Convert.ToString(v,CultureInfo.InvariantCulture);}
/// <summary>
/// Each bare ? outside a quoted literal becomes @p1, @p2… in order, since the driver binds only
/// named or numbered parameters.
/// </summary>
SqliteCommand Command(string sql,object[] args){var text=new StringBuilder();int n=0;char quote='\0';foreach(char ch in sql){if(quote!='\0'){if(ch==quote)quote='\0';}else if(ch=='\''||ch=='"'){quote=ch;}else if(ch=='?'){text.Append("@p").Append(++n);continue;}text.Append(ch);}
var cmd=c.CreateCommand();cmd.CommandText=text.ToString();cmd.Transaction=tx;for(int i=0;i<args.Length;i++){cmd.Parameters.AddWithValue("@p"+(i+1),args[i]??DBNull.Value);}return cmd;}
/// <summary>
/// The first column of the first row, or "" when there is no row.
/// </summary>
internal string One(string sql,params object[] args){using(var cmd=Command(sql,args)){return Text(cmd.ExecuteScalar());}}
internal List<string[]> Run(string sql,params object[] args){var rows=new List<string[]>();using(var cmd=Command(sql,args))using(var r=cmd.ExecuteReader()){while(r.Read()){var row=new string[r.FieldCount];for(int i=0;i<row.Length;i++){row[i]=Text(r.GetValue(i));}rows.Add(row);}}return rows;}
/// <summary>
/// Any exception rolls the whole action back before it is rethrown. Called inside another Atomic,
/// the action joins that transaction, so its failure also undoes the outer one.
/// </summary>
internal void Atomic(Action action){if(tx!=null){action();return;}tx=c.BeginTransaction();try{action();tx.Commit();}catch{tx.Rollback();throw;}finally{tx.Dispose();tx=null;}}
/// <summary>
/// SQLite's online backup replaces everything in target with this database.
/// </summary>
internal void CopyTo(Database target){c.BackupDatabase(target.c);}
public void Dispose(){c.Dispose();}
}}
