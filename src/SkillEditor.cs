/*
 * Shows the current classroom's students as a grid with one combo-box column per attribute
 * definition, and writes each change back into the students' Fields before calling app.Save.
 * BuildTable copies students into a DataTable whose row i is student i and whose column n+1 is
 * attribute n. SaveGrid walks the same indexes back, so both depend on c.Students and c.Attributes
 * keeping their order. Edits come from the cell combos, Ctrl+V paste and the bulk apply row, and
 * the code sets the shared refreshing flag around its own changes so that SaveGrid runs once
 * rather than once per cell. Attribute add, edit and delete go through a dialog and a context
 * menu, and Refresh then rebuilds the whole grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ClassroomCompanion {
/// <summary>
/// SaveGrid and the combo handlers return early while refreshing is true. bulkField lists
/// attributes in c.Attributes order, so its SelectedIndex is used directly as an attribute index.
/// </summary>
public class SkillEditor:StackPanel{CompanionApp app;Classroom c;DataGrid grid;DataTable table;bool refreshing;ComboBox bulkField,bulkValue;
 private string T(string s){return app.T(s);}
 /// <summary>
 /// With no current classroom the panel stays empty and no controls or handlers are created.
 /// </summary>
 public SkillEditor(CompanionApp a){app=a;c=a.Current;if(c==null)return;V2.EnsureDefinitions(c);Children.Add(Ui.Text(T("SkillGridHelp"),13,Ui.Muted));Children.Add(Ui.Row(Ui.Button(T("AddAttribute"),()=>EditDefinition(null),true),Ui.Button(T("ManageAttributes"),Manage,false)));
  // The value list is refilled from Options whenever the chosen attribute changes, and it is
  // filled once here for the initial selection.
  bulkField=Ui.Combo(c.Attributes.Select(d=>d.Name));bulkField.Width=160;bulkValue=Ui.Combo(new string[0]);bulkValue.Width=150;bulkField.SelectionChanged+=(s,e)=>BulkOptions();var b=Ui.Row(bulkField,bulkValue,Ui.Button(T("ApplySelected"),Bulk,false));Children.Add(b);BulkOptions();
  grid=new DataGrid(){AutoGenerateColumns=false,CanUserAddRows=false,CanUserDeleteRows=false,SelectionMode=DataGridSelectionMode.Extended,SelectionUnit=DataGridSelectionUnit.CellOrRowHeader,MinHeight=330,MaxHeight=620,RowHeight=42,ColumnHeaderHeight=40,GridLinesVisibility=DataGridGridLinesVisibility.Horizontal,HorizontalGridLinesBrush=new SolidColorBrush(Color.FromRgb(227,234,245)),AlternatingRowBackground=Ui.Surface,FontSize=13,HeadersVisibility=DataGridHeadersVisibility.All,BorderThickness=new Thickness(0),Background=Brushes.White};
  Children.Add(grid);BuildTable();
  // Ctrl+V is marked handled so the grid's own paste does not run, and the clipboard block goes
  // through Paste instead.
  grid.PreviewKeyDown+=(s,e)=>{if(e.Key==Key.V&&(Keyboard.Modifiers&ModifierKeys.Control)!=0){e.Handled=true;Ui.Guard(Paste);}};
  // Cancelled edits and edits made during a rebuild are ignored. The commit and save are queued at
  // Background priority so they run after the grid finishes ending the cell edit, which lets the
  // new value reach the DataRow before SaveGrid reads it.
  grid.CellEditEnding+=(s,e)=>{if(refreshing||e.EditAction==DataGridEditAction.Cancel)return;grid.Dispatcher.BeginInvoke(new Action(()=>{grid.CommitEdit(DataGridEditingUnit.Row,true);Ui.Guard(SaveGrid);}),System.Windows.Threading.DispatcherPriority.Background);};}
 /// <summary>
 /// Columns are named C plus the attribute's index rather than its name, so the binding paths do
 /// not depend on attribute names. A missing value becomes an empty string, which matches the blank
 /// first option.
 /// </summary>
 void BuildTable(){refreshing=true;table=new DataTable();table.Columns.Add("Student");foreach(var a in c.Attributes)table.Columns.Add("C"+c.Attributes.IndexOf(a));foreach(var s in c.Students){var row=table.NewRow();row[0]=s.Name;foreach(var d in c.Attributes)row[c.Attributes.IndexOf(d)+1]=s.Fields.ContainsKey(d.Name)?s.Fields[d.Name]:"";table.Rows.Add(row);}
  grid.Columns.Clear();grid.Columns.Add(new DataGridTextColumn(){Header=T("StudentName"),Binding=new System.Windows.Data.Binding("[Student]"),IsReadOnly=true,Width=new DataGridLength(180)});
  foreach(var a in c.Attributes){
   // def captures the current attribute so each column's binding and ItemsSource use their own
   // definition. One items list is built per column and shared by all its cells. A pick writes
   // straight into the row and is saved at once unless a rebuild is running. A stored value
   // missing from the list could not show as selected, so Options appends stored values.
   var def=a;var tpl=new DataTemplate();var combo=new FrameworkElementFactory(typeof(ComboBox));combo.SetValue(ItemsControl.ItemsSourceProperty,Options(def));combo.SetValue(FrameworkElement.MinHeightProperty,30.0);combo.SetValue(FrameworkElement.MarginProperty,new Thickness(4));combo.SetBinding(Selector.SelectedItemProperty,new System.Windows.Data.Binding("["+"C"+c.Attributes.IndexOf(def)+"]"){Mode=System.Windows.Data.BindingMode.TwoWay,UpdateSourceTrigger=System.Windows.Data.UpdateSourceTrigger.PropertyChanged});combo.AddHandler(Selector.SelectionChangedEvent,new SelectionChangedEventHandler((s,e)=>{if(!refreshing)Ui.Guard(SaveGrid);}));tpl.VisualTree=combo;grid.Columns.Add(new DataGridTemplateColumn(){Header=def.Name,CellTemplate=tpl,Width=new DataGridLength(150)});}
  // Combos created later during layout may still raise SelectionChanged, but SaveGrid then finds
  // no difference and does not save.
  grid.ItemsSource=table.DefaultView;refreshing=false;}
 /// <summary>
 /// For a rating, Options lists an empty entry, then steps of 1 from Min. For example, Min 1 and
 /// Max 5 give "", 1 to 5, while Min 1.5 and Max 3 give 1.5 and 2.5. The tolerance keeps Max when
 /// floating sums fall just short of it, and the count cap allows at most 101 numbers. Values
 /// students already hold that fall outside these choices are appended.
 /// </summary>
 List<string> Options(AttributeDefinition d){var values=new List<string>{""};if(d.Kind=="Category")values.AddRange(d.Categories);else for(double x=d.Min;x<=d.Max+.00001&&values.Count<102;x++)values.Add(x.ToString("0.###",System.Globalization.CultureInfo.InvariantCulture));values.AddRange(c.Students.Where(s=>s.Fields.ContainsKey(d.Name)).Select(s=>s.Fields[d.Name]).Where(v=>!values.Contains(v)));return values.Distinct().ToList();}
 /// <summary>
 /// Row i is compared with c.Students[i], which relies on DataTable.Rows keeping build order even
 /// when the view is sorted. A blank cell removes the field, and app.Save runs only if some field
 /// was added, changed or removed.
 /// </summary>
 void SaveGrid(){if(refreshing)return;bool changed=false;for(int i=0;i<table.Rows.Count;i++)foreach(var d in c.Attributes){string v=Convert.ToString(table.Rows[i][c.Attributes.IndexOf(d)+1]).Trim();if(v==""){if(c.Students[i].Fields.Remove(d.Name))changed=true;continue;}if(!c.Students[i].Fields.ContainsKey(d.Name)||c.Students[i].Fields[d.Name]!=v){c.Students[i].Fields[d.Name]=v;changed=true;}}if(changed)app.Save();}
 /// <summary>
 /// Index 0 is always the empty option, so a fresh selection defaults to clearing the field.
 /// </summary>
 void BulkOptions(){bulkValue.Items.Clear();if(bulkField.SelectedIndex<0)return;foreach(var v in Options(c.Attributes[bulkField.SelectedIndex]))bulkValue.Items.Add(v);bulkValue.SelectedIndex=0;}
 /// <summary>
 /// Cell and row-header selections are both reduced to distinct DataRows. The writes run with
 /// refreshing set so no per-cell saves happen, and one SaveGrid then stores them all. A null value
 /// is written as empty, which removes the field.
 /// </summary>
 void Bulk(){if(bulkField.SelectedIndex<0)return;var rows=grid.SelectedCells.Select(cell=>((DataRowView)cell.Item).Row).Distinct().ToList();if(rows.Count==0)throw new Exception(T("SelectStudents"));refreshing=true;foreach(var r in rows)r[bulkField.SelectedIndex+1]=(string)(bulkValue.SelectedItem??"");refreshing=false;SaveGrid();}
 // Applies a tab-delimited Excel-style block starting at studentRow, a row in the grid's shown
 // order, and attributeColumn, and validates every value and finds every row before changing the
 // table, since a sorted grid can reorder as values change. Ratings are stored in invariant form,
 // and a value off the cells' lists rebuilds the grid so it shows.
 public void PasteValues(int startRow,int startColumn,string text){var lines=text.Replace("\r","").TrimEnd('\n').Split('\n');var changes=new List<Tuple<DataRow,int,string>>();for(int r=0;r<lines.Length;r++){var parts=lines[r].Split('\t');for(int column=0;column<parts.Length;column++){int row=startRow+r,attr=startColumn+column;if(row>=c.Students.Count||attr<0||attr>=c.Attributes.Count)throw new Exception(T("PasteOutsideGrid"));var def=c.Attributes[attr];string v=parts[column].Trim();if(v!=""){double n;if(def.Kind=="Rating"?!V2.Number(v,out n)||n<def.Min||n>def.Max:!def.Categories.Contains(v))throw new Exception(T("InvalidSkillValue")+": "+def.Name+" = "+v);if(def.Kind=="Rating"&&V2.Number(v,out n))v=n.ToString(System.Globalization.CultureInfo.InvariantCulture);}changes.Add(Tuple.Create(((DataRowView)grid.Items[row]).Row,attr,v));}}var rebuild=changes.Any(ch=>ch.Item3!=""&&!Options(c.Attributes[ch.Item2]).Contains(ch.Item3));refreshing=true;foreach(var ch in changes)ch.Item1[ch.Item2+1]=ch.Item3;refreshing=false;SaveGrid();if(rebuild)BuildTable();}
 /// <summary>
 /// Column 0 holds student names, so skill columns are offset by one. Columns are found by their
 /// index, not their display position, which changes when a column is dragged.
 /// </summary>
 void Paste(){var cell=grid.CurrentCell;if(!cell.IsValid||grid.Columns.IndexOf(cell.Column)==0)throw new Exception(T("SelectSkillCell"));var drv=(DataRowView)cell.Item;PasteValues(grid.Items.IndexOf(drv),grid.Columns.IndexOf(cell.Column)-1,Clipboard.GetText());}
 /// <summary>
 /// Deleting an attribute also drops every student's value for it and every criterion whose Field
 /// names it.
 /// </summary>
 void Manage(){var cm=new ContextMenu();foreach(var a in c.Attributes){var d=a;MenuItem m=new MenuItem{Header=d.Name};var edit=new MenuItem{Header=T("Edit")};edit.Click+=(s,e)=>EditDefinition(d);m.Items.Add(edit);var del=new MenuItem{Header=T("Delete")};del.Click+=(s,e)=>Ui.Guard(()=>{if(!Ui.Confirm(T("DeleteAttributeWarning")))return;c.Attributes.Remove(d);foreach(var st in c.Students)st.Fields.Remove(d.Name);c.Criteria.RemoveAll(x=>x.Field==d.Name);app.Save();Refresh();});m.Items.Add(del);cm.Items.Add(m);}cm.IsOpen=true;}
 /// <summary>
 /// The first attribute is reselected because the bulk list is rebuilt from scratch.
 /// </summary>
 void Refresh(){bulkField.Items.Clear();foreach(var a in c.Attributes)bulkField.Items.Add(a.Name);if(bulkField.Items.Count>0)bulkField.SelectedIndex=0;BulkOptions();BuildTable();}
 /// <summary>
 /// A null previous means a new attribute with a default range of 1 to 5; otherwise the dialog
 /// edits that definition object in place.
 /// </summary>
 void EditDefinition(AttributeDefinition previous){var dialog=new Window{Title=T("Attribute"),Width=470,Height=570,Owner=app.Manager,Background=Ui.Surface,WindowStartupLocation=WindowStartupLocation.CenterOwner};var p=new StackPanel{Margin=new Thickness(22)};var name=Ui.Input(previous==null?"":previous.Name);var type=Ui.Combo(new[]{T("Rating"),T("Category")},previous!=null&&previous.Kind=="Category"?1:0);var min=Ui.Input(previous==null?"1":previous.Min.ToString(System.Globalization.CultureInfo.InvariantCulture));var max=Ui.Input(previous==null?"5":previous.Max.ToString(System.Globalization.CultureInfo.InvariantCulture));var options=Ui.Input(previous==null?"":string.Join("\n",previous.Categories),4);
 p.Children.Add(Ui.Text(T("AttributeName"),15));p.Children.Add(name);p.Children.Add(type);
 var rating=new StackPanel();rating.Children.Add(Ui.Text(T("RatingRange"),13,Ui.Muted));min.Width=max.Width=100;rating.Children.Add(Ui.Row(min,max));p.Children.Add(rating);
 var cat=new StackPanel();cat.Children.Add(Ui.Text(T("CategoriesOnePerLine"),13,Ui.Muted));cat.Children.Add(options);p.Children.Add(cat);
 // Only the section for the chosen kind is visible: index 0 is Rating and index 1 is Category.
 Action visibility=()=>{rating.Visibility=type.SelectedIndex==0?Visibility.Visible:Visibility.Collapsed;cat.Visibility=type.SelectedIndex==1?Visibility.Visible:Visibility.Collapsed;};type.SelectionChanged+=(s,e)=>visibility();visibility();
 // Names must be non-empty, not Student, free of brackets, tabs and newlines, and unique among the
 // other definitions. The range is checked for both kinds: Max must exceed Min by at most 100, so
 // 1 to 101 passes and 1 to 102 fails. On a rename, each student's value moves to the new key and
 // matching criteria follow. Existing values are not rechecked against a new kind or range.
 p.Children.Add(Ui.Button(T("Save"),()=>{double a,b;string n=name.Text.Trim();if(n==""||n=="Student"||n.IndexOfAny(new[]{'[',']','\t','\n'})>=0||c.Attributes.Any(d=>d!=previous&&d.Name==n))throw new Exception(T("UniqueAttributeName"));if(!V2.Number(min.Text,out a)||!V2.Number(max.Text,out b)||b<=a||b-a>100)throw new Exception(T("RatingRangeError"));var e=options.Text.Split('\n').Select(x=>x.Trim()).Where(x=>x!="").Distinct().ToList();if(type.SelectedIndex==1&&e.Count==0)throw new Exception(T("CategoryRequired"));string old=previous==null?null:previous.Name;var def=previous??new AttributeDefinition();def.Name=n;def.Kind=type.SelectedIndex==0?"Rating":"Category";def.Min=a;def.Max=b;def.Categories=e;if(previous==null)c.Attributes.Add(def);else if(old!=n){foreach(var s in c.Students)if(s.Fields.ContainsKey(old)){s.Fields[n]=s.Fields[old];s.Fields.Remove(old);}foreach(var r in c.Criteria.Where(r=>r.Field==old))r.Field=n;}app.Save();dialog.Close();Refresh();},true));
 dialog.Content=new ScrollViewer{Content=p};dialog.ShowDialog();}}}
