/*
 * Builds one imported class from roster text, taking each student's name from the first field of a
 * line. Xlsx turns the first worksheet of a workbook into that text by writing each row's column A
 * value as a quoted line.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
namespace ClassroomCompanion
{
 public class ImportResult{public List<Classroom> Classes=new List<Classroom>();public List<string> Warnings=new List<string>();}
 public static class RosterImport
 {
  public static ImportResult Parse(string text)
  {
   // n counts every physical line, so warnings cite source positions.
   var r=new ImportResult();Classroom c=null;int n=0;
   foreach(var raw in text.Replace("\r","").Split('\n')){n++;
    var line=raw.Trim();if(line==""||line.StartsWith("//"))continue;
    // A class made here from only a header line is removed at the end.
    var fields=Csv(line);if(c==null){c=new Classroom{Name="Imported class"};r.Classes.Add(c);}
    if(fields[0].Equals("name",StringComparison.OrdinalIgnoreCase)||fields[0].Equals("student",StringComparison.OrdinalIgnoreCase))continue;
    var name=fields[0]; if(string.IsNullOrWhiteSpace(name)){r.Warnings.Add("Line "+n+": empty name; skipped.");continue;}
    if(name.Length>150){r.Warnings.Add("Line "+n+": name too long; skipped.");continue;}
    if(c.Students.Any(st=>st.Name==name))r.Warnings.Add("Duplicate name retained: "+name);
    c.Students.Add(new Student{Name=name});
   }
   r.Classes.RemoveAll(x=>x.Students.Count==0);return r;
  }
  /// <summary>
  /// Quotes toggle quoting, and a doubled quote inside quotes is literal. Example: "a,""b""",c
  /// yields a,"b" and c.
  /// </summary>
  public static List<string> Csv(string line)
  {
   var fields=new List<string>();string cur="";bool q=false;
    for(int i=0;i<line.Length;i++){char ch=line[i];
      if(ch=='"'){if(q && i+1<line.Length && line[i+1]=='"'){cur+='"';i++;}else q=!q;}
      else if((ch==','||ch=='\t') && !q){fields.Add(cur.Trim());cur="";}
      else cur+=ch;}
   fields.Add(cur.Trim());return fields;
  }
  public static string Xlsx(string path)
  {
   using(var z=ZipFile.OpenRead(path)){
      XNamespace ns="http://schemas.openxmlformats.org/spreadsheetml/2006/main";
      var shared=new List<string>();var st=z.GetEntry("xl/sharedStrings.xml");
      if(st!=null)using(var s=st.Open())shared=XDocument.Load(s).Descendants(ns+"si").Select(si=>string.Concat(si.Descendants(ns+"t").Select(t=>t.Value))).ToList();
      var wb=z.GetEntry("xl/workbook.xml"); var rels=z.GetEntry("xl/_rels/workbook.xml.rels");
      if(wb==null||rels==null)throw new Exception("Invalid Excel workbook.");
      string relation;using(var s=wb.Open())relation=(string)XDocument.Load(s).Descendants(ns+"sheet").First().Attribute(XName.Get("id","http://schemas.openxmlformats.org/officeDocument/2006/relationships"));
      string target;
      using(var s=rels.Open())target=(string)XDocument.Load(s).Descendants().Where(x=>x.Name.LocalName=="Relationship"&&(string)x.Attribute("Id")==relation).Select(x=>(string)x.Attribute("Target")).First();
      // A target is relative to xl/ unless it begins with a slash.
      string full=target.StartsWith("/")?target.TrimStart('/'):"xl/"+target;var e=z.GetEntry(full);if(e==null)throw new Exception("Cannot find first worksheet.");
      using(var s=e.Open()){var doc=XDocument.Load(s);
       return string.Join("\n",doc.Descendants(ns+"row").Select(row=>{
        // The second character must not be a letter, which excludes AA onward. A row with no such
        // cell becomes an empty line, which Parse skips.
        var a=row.Elements(ns+"c").FirstOrDefault(c=>((string)c.Attribute("r")??"A").StartsWith("A")&&!char.IsLetter(((string)c.Attribute("r")??"A1")[1]));if(a==null)return"";
        var v=(string)a.Element(ns+"v")??"";if((string)a.Attribute("t")=="s")v=shared[int.Parse(v)];if((string)a.Attribute("t")=="inlineStr")v=string.Concat(a.Descendants(ns+"t").Select(t=>t.Value));
        // Quoting keeps commas and tabs inside the value when Csv reads it back.
        return '"'+v.Replace("\"","\"\"")+'"';
       }));
      }
   }
  }
 }
}
