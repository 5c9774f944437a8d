/*
 * Runs a window for editing one classroom's seating plan on a fixed 1200×780 canvas. The plan is
 * edited as a working copy of the classroom's seating, and only saving a preset copies it back.
 * Most edits follow the same path: change the furniture list or its seats, set the dirty flag,
 * then call Render, which rebuilds the whole canvas. Presets are stored in the shared app state
 * and saved through the app. A second window can show the class a bitmap of the same canvas, drawn
 * with the presentation flag set so that no editing controls appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Canvas = System.Windows.Controls.Canvas;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Orientation = System.Windows.Controls.Orientation;
using TextBox = System.Windows.Controls.TextBox;

namespace ClassroomCompanion {
public class SeatingWindow:Window{
/// <summary>
/// dirty marks changes that are not yet saved; Closing, Generate, UseGroups and LoadFavorite check
/// it before discarding work. presentation makes Render leave out the buttons, drag handle and seat
/// drop targets.
/// </summary>
CompanionApp app;Classroom classroom;List<Furniture> furniture;Canvas room;ComboBox shape;TextBox clusters,capacity;bool dirty,presentation;
WrapPanel tools;ComboBox favorites;string favoriteId="";Window classroomView;Image classroomImage;
/// <summary>
/// selected is the furniture that the size slider acts on, or null for all of it. selecting is set
/// while AttachDrag moves the slider to the selected item's scale, so that this move does not
/// rescale anything.
/// </summary>
TextBox spacing,aisle;ScrollViewer roomScroll;Slider zoom;Slider furnitureSize;Furniture selected;bool selecting;TextBlock selectedLabel;
string T(string s){return app.T(s);}
/// <summary>
/// furniture is a copy of classroom.Seating, so edits do not reach the classroom until a save
/// assigns a new copy back.
/// </summary>
public SeatingWindow(CompanionApp a){app=a;classroom=a.Current;furniture=Data.Copy(classroom.Seating);Title=T("Seating");Width=1160;Height=800;Background=Ui.Surface;var root=new DockPanel();var top=new StackPanel{Margin=new Thickness(18,14,18,0)};
 top.Children.Add(Ui.Text(T("Seating")+" · "+classroom.Name,25));top.Children.Add(Ui.Text(app.SharedScreen?T("SharedScreen"):T("TeacherOnly"),12,Ui.Muted));
tools=new WrapPanel();favorites=Ui.Combo(FavoriteList().Select(f=>f.Name),0);favorites.MinWidth=170;tools.Children.Add(favorites);tools.Children.Add(Ui.Button(T("Load"),LoadFavorite));tools.Children.Add(Ui.Button(T("Save"),()=>SaveFavorite(false)));
tools.Children.Add(Ui.Button(T("SaveAs"),()=>SaveFavorite(true)));tools.Children.Add(Ui.Button(T("Rename"),RenameFavorite));tools.Children.Add(Ui.Button(T("Delete"),DeleteFavorite));
tools.Children.Add(Ui.Button(T("ShowToClass"),ShowLayout,true));tools.Children.Add(Ui.Button(T("UpdateDisplay"),()=>{if(classroomView==null){ShowLayout();return;}Publish();}));
tools.Children.Add(Ui.Button(T("HideDisplay"),()=>{if(classroomView!=null)classroomView.Close();}));top.Children.Add(tools);
var editor=new WrapPanel{Margin=new Thickness(0,8,0,5)};
shape=Ui.Combo(new[]{T("Tables"),T("Circles"),T("TraditionalRows"),T("UShapes")},0);clusters=Ui.Input("4",1);clusters.Width=50;capacity=Ui.Input("5",1);capacity.Width=50;
spacing=Ui.Input("15",1);spacing.Width=50;
aisle=Ui.Input("0",1);aisle.Width=50;
editor.Children.Add(shape);editor.Children.Add(Ui.Text(T("RowsOrClusters"),12));editor.Children.Add(clusters);editor.Children.Add(Ui.Text(T("SeatsEach"),12));editor.Children.Add(capacity);
editor.Children.Add(Ui.Button(T("CreateLayout"),Generate));editor.Children.Add(Ui.Button(T("UseGroups"),UseGroups));editor.Children.Add(Ui.Button(T("AssignStudents"),Assign));top.Children.Add(editor);
var options=new WrapPanel();options.Children.Add(Ui.Text(T("SpacingPercent"),12));options.Children.Add(spacing);options.Children.Add(Ui.Text(T("AisleAfter"),12));options.Children.Add(aisle);
top.Children.Add(new Expander{Header=T("LayoutOptions"),Content=options});
var display=new WrapPanel();zoom=new Slider{Minimum=.35,Maximum=1.8,Value=.8,Width=130,Margin=new Thickness(6,8,12,6)};display.Children.Add(Ui.Text(T("Zoom"),12));display.Children.Add(zoom);display.Children.Add(Ui.Button(T("FitRoom"),FitRoom));display.Children.Add(Ui.Button(T("CenterLayout"),()=>{V3.Center(furniture);dirty=true;Render();}));selectedLabel=Ui.Text(T("AllFurniture"),12);display.Children.Add(selectedLabel);
// With no selection, one slider move resets every piece to the same scale, including sizes set
// earlier one by one.
furnitureSize=new Slider{Minimum=.4,Maximum=2,Value=1,Width=120,Margin=new Thickness(6,8,6,6)};display.Children.Add(furnitureSize);furnitureSize.ValueChanged+=(s,e)=>{if(selecting)return;foreach(Furniture item in selected==null?furniture:new List<Furniture>{selected})item.Scale=furnitureSize.Value;dirty=true;Render();};
display.Children.Add(Ui.Button(T("SelectAllFurniture"),()=>{selected=null;selectedLabel.Text=T("AllFurniture");}));top.Children.Add(display);DockPanel.SetDock(top,Dock.Top);root.Children.Add(top);
var help=Ui.Text(T("SeatingEditorHelp"),12,Ui.Muted);help.Margin=new Thickness(18,0,18,8);DockPanel.SetDock(help,Dock.Bottom);root.Children.Add(help);
room=new Canvas{Width=1200,Height=780,Background=Brushes.White,ClipToBounds=true};roomScroll=new ScrollViewer{Content=room,HorizontalScrollBarVisibility=ScrollBarVisibility.Auto,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,Margin=new Thickness(18,10,18,10)};
root.Children.Add(roomScroll);
// FitRoom waits for Loaded because the scroll viewer has no viewport size before the first layout,
// and FitRoom returns early in that case.
zoom.ValueChanged+=(s,e)=>{room.LayoutTransform=new ScaleTransform(zoom.Value,zoom.Value);};room.LayoutTransform=new ScaleTransform(.8,.8);Loaded+=(s,e)=>FitRoom();Content=root;Render();
// Closing is cancelled only when there are unsaved changes and Ui.Confirm returns false.
Closing+=(s,e)=>{if(dirty&&!Ui.Confirm(T("UnsavedLayout")))e.Cancel=true;};
}
/// <summary>
/// The checks allow 1 to 24 rows or clusters and 1 to 40 seats each; anything else, or text that is
/// not a number, throws before any change is made.
/// </summary>
void Generate(){int n;if(!int.TryParse(clusters.Text,out n)||!int.TryParse(capacity.Text,out int cap)||n<1||n>24||cap<1||cap>40)throw new Exception(T("LayoutBounds"));if(dirty&&!Ui.Confirm(T("ReplaceLayout")))return;
 // Index 2 (TraditionalRows) is built by V2.Rows from the spacing and aisle fields instead of the
 // grid below.
 if(shape.SelectedIndex==2){double sp;int ai;if(!double.TryParse(spacing.Text,out sp)||!int.TryParse(aisle.Text,out ai))throw new Exception(T("PositiveNumber"));furniture=V2.Rows(n,cap,sp,ai);dirty=true;Render();return;}
 // The grid uses ceil(√n) columns. For n=5 that gives 3 columns and ceil(5/3)=2 rows, so each cell
 // is 380 wide and 325 tall, and item 4 lands at X=400, Y=405.
 furniture.Clear();int columns=(int)Math.Ceiling(Math.Sqrt(n));
 for(int i=0;i<n;i++){var f=new Furniture{Scale=1.15,Shape=new[]{"Table","Circle","Row","U"}[shape.SelectedIndex],X=20+(i%columns)*(1140d/columns),Y=80+(i/columns)*(650/Math.Ceiling((double)n/columns))};
  for(int k=0;k<cap;k++)f.Seats.Add(new Seat());furniture.Add(f);} dirty=true;Render();}
void UseGroups(){if(classroom.Groups.Count==0)throw new Exception(T("NoGroups"));if(dirty&&!Ui.Confirm(T("ReplaceLayout")))return;
 // In row mode every group gets a block of cap consecutive entries. Member k of group i takes the
 // first seat of entry i*cap+k, and cap is the size of the largest group, at least 1.
 if(shape.SelectedIndex==2){int cap=Math.Max(1,classroom.Groups.Max(g=>g.Members.Count));furniture=V2.Rows(classroom.Groups.Count,cap,15,0);for(int i=0;i<classroom.Groups.Count;i++)for(int k=0;k<classroom.Groups[i].Members.Count;k++)furniture[i*cap+k].Seats[0].StudentId=classroom.Groups[i].Members[k];dirty=true;Render();return;}
 furniture.Clear();int n=classroom.Groups.Count,columns=(int)Math.Ceiling(Math.Sqrt(n));
 // Member ids with no matching student are dropped, so a group whose members have all gone becomes
 // a table with no seats.
 for(int i=0;i<n;i++){var g=classroom.Groups[i];furniture.Add(new Furniture{Scale=1.15,Shape=new[]{"Table","Circle","Row","U"}[shape.SelectedIndex],X=20+(i%columns)*(1140d/columns),Y=80+(i/columns)*(650/Math.Ceiling((double)n/columns)),Seats=g.Members.Where(id=>classroom.Students.Any(s=>s.Id==id)).Select(id=>new Seat{StudentId=id}).ToList()});}
 dirty=true;Render();}
/// <summary>
/// Absent students are left out. Seats are taken in furniture order and then seat order.
/// </summary>
void Assign(){var students=classroom.Students.Where(s=>!s.Absent).ToList();var seats=furniture.SelectMany(f=>f.Seats).ToList();
 if(seats.Count<students.Count)throw new Exception(T("NotEnoughSeats"));if(!Ui.Confirm(T("ReplaceAssignments")))return;
 // A Fisher–Yates shuffle, so every order of the present students is equally likely.
 for(int i=students.Count-1;i>0;i--){int j=Randomness.Next(i+1);var t=students[i];students[i]=students[j];students[j]=t;}
 // Seats past the student count are emptied. With 3 students and 5 seats, seats 3 and 4 lose any
 // earlier assignment.
 for(int i=0;i<seats.Count;i++)seats[i].StudentId=i<students.Count?students[i].Id:"";dirty=true;Render();}
/// <summary>
/// A selection that points at removed furniture is cleared so the size slider goes back to acting
/// on all of it.
/// </summary>
void Render(){if(selected!=null&&!furniture.Contains(selected)){selected=null;selectedLabel.Text=T("AllFurniture");}room.Children.Clear();
 room.Children.Add(new Border{Background=Ui.Ink,Width=600,Height=36,CornerRadius=new CornerRadius(6),Child=new TextBlock{Text=T("FrontOfRoom"),Foreground=Brushes.White,HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center}});
 Canvas.SetLeft(room.Children[0],300);Canvas.SetTop(room.Children[0],10);
 // Rotation happens about a point inside the panel and the scale is applied after it. A desk uses
 // a smaller panel and a different pivot.
 for(int furnitureIndex=0;furnitureIndex<furniture.Count;furnitureIndex++){var f=furniture[furnitureIndex];var panel=new Canvas{Width=f.Shape=="Desk"?158:250,Height=f.Shape=="Desk"?112:200,Background=Brushes.Transparent,RenderTransform=new TransformGroup{Children={new RotateTransform(f.Angle,f.Shape=="Desk"?70:120,f.Shape=="Desk"?43:95),new ScaleTransform(f.Scale,f.Scale)}}};
  Canvas.SetLeft(panel,f.X);Canvas.SetTop(panel,f.Y);
  var body=new Border{Width=f.Shape=="Desk"?140:f.Shape=="Row"?200:160,Height=f.Shape=="Desk"?86:f.Shape=="Row"?60:110,Background=new SolidColorBrush(Color.FromRgb(0xE2,0xEA,0xF8)),CornerRadius=new CornerRadius(f.Shape=="Circle"?60:10),BorderBrush=new SolidColorBrush(Color.FromRgb(0xB6,0xC7,0xE1)),BorderThickness=new Thickness(2)};
  Canvas.SetLeft(body,f.Shape=="Row"?20:55);Canvas.SetTop(body,f.Shape=="Row"?75:48);body.Child=new TextBlock{Text=(furnitureIndex+1).ToString(),FontSize=22,Foreground=Ui.Muted,HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center};
  panel.Children.Add(body);
  // A desk loses the number label and its body moves to the panel origin, which leaves room for
  // the buttons at x=145.
  if(f.Shape=="Desk"){body.Child=null;Canvas.SetLeft(body,0);Canvas.SetTop(body,0);}
  // A white block drawn over the middle of the body gives the U its open centre.
  if(f.Shape=="U"){var open=new Border{Width=64,Height=72,Background=Brushes.White};Canvas.SetLeft(open,88);Canvas.SetTop(open,40);panel.Children.Add(open);}
  // Absent students show on a grey label; an empty seat shows a dash and an empty-seat tooltip.
  for(int k=0;k<f.Seats.Count;k++){var seat=f.Seats[k];var st=classroom.Students.FirstOrDefault(s=>s.Id==seat.StudentId);var label=new Border{Width=f.Shape=="Desk"?126:106,Height=42,CornerRadius=new CornerRadius(7),Background=st!=null&&st.Absent?new SolidColorBrush(Color.FromRgb(0xEE,0xEE,0xEE)):Brushes.White,BorderBrush=Ui.Blue,BorderThickness=new Thickness(1),ToolTip=st==null?T("EmptySeat"):st.Name,Child=new TextBlock{Text=st==null?"—":st.Name,FontSize=17,TextTrimming=TextTrimming.CharacterEllipsis,Margin=new Thickness(5),HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center}};
   double x,y;Position(f.Shape,k,f.Seats.Count,out x,out y);Canvas.SetLeft(label,x);Canvas.SetTop(label,y);
   label.AllowDrop=!presentation;Point seatOrigin=default(Point);
   label.PreviewMouseLeftButtonDown+=(s,e)=>{seatOrigin=e.GetPosition(room);};
   // A drag starts only after the pointer has moved more than 8 units in room coordinates from the
   // press, so a plain click does not start one. The Seat object itself is the drag payload.
   label.MouseMove+=(s,e)=>{if(!presentation&&e.LeftButton==MouseButtonState.Pressed&&(e.GetPosition(room)-seatOrigin).Length>8){DragDrop.DoDragDrop(label,new DataObject("ClassroomSeat",seat),DragDropEffects.Move);e.Handled=true;}};
   // Dropping swaps the two StudentIds, so a student dropped on an occupied seat trades places
   // with its occupant.
   label.Drop+=(s,e)=>{if(presentation||!e.Data.GetDataPresent("ClassroomSeat"))return;Seat source=(Seat)e.Data.GetData("ClassroomSeat");string current=seat.StudentId;seat.StudentId=source.StudentId;source.StudentId=current;dirty=true;Render();e.Handled=true;};
   // A null result from the prompt means cancel and changes nothing. Blank text empties the seat.
   label.MouseRightButtonDown+=(s,e)=>{if(presentation)return;string seatInput=Ui.Prompt(T("AssignSeat"),st==null?"":st.Name,T("AssignSeatHelp"));if(seatInput==null)return;
    // The text must match exactly one student by name or Id. That student is first removed from
    // every other seat, so a student never holds two seats after this.
    if(string.IsNullOrWhiteSpace(seatInput))seat.StudentId="";else{var matches=classroom.Students.Where(s2=>s2.Name==seatInput||s2.Id==seatInput).ToList();if(matches.Count!=1){MessageBox.Show(T("AmbiguousStudent"));return;}var chosen=matches[0];foreach(Seat other in furniture.SelectMany(ff=>ff.Seats))if(other.StudentId==chosen.Id)other.StudentId="";seat.StudentId=chosen.Id;}
    dirty=true;Render();e.Handled=true;};
   panel.Children.Add(label);}
  if(!presentation){var options=Ui.Button("⋯",()=>EditFurniture(f));options.Padding=new Thickness(3);options.MinHeight=25;Canvas.SetLeft(options,f.Shape=="Desk"?145:175);Canvas.SetTop(options,f.Shape=="Desk"?28:145);panel.Children.Add(options);
   // Each click turns the piece 15° more and wraps at 360.
   var rotate=Ui.Button("↻",()=>{f.Angle=(f.Angle+15)%360;dirty=true;Render();});rotate.Padding=new Thickness(3);rotate.MinHeight=25;Canvas.SetLeft(rotate,f.Shape=="Desk"?145:205);Canvas.SetTop(rotate,f.Shape=="Desk"?62:145);panel.Children.Add(rotate);
   var delete=Ui.Button("×",()=>{if(Ui.Confirm(T("RemoveFurniture"))){furniture.Remove(f);dirty=true;Render();}});delete.Padding=new Thickness(3);delete.MinHeight=25;Canvas.SetLeft(delete,f.Shape=="Desk"?145:205);Canvas.SetTop(delete,5);panel.Children.Add(delete);}
  AttachDrag(body,panel,f);
  // The body and the drag handle both move the panel; the handle sits above a desk, at y=-23.
  if(!presentation){var dragHandle=new Border{Width=64,Height=26,Background=new SolidColorBrush(Color.FromRgb(0xE1,0xEA,0xFA)),CornerRadius=new CornerRadius(6),Cursor=Cursors.SizeAll,Child=new TextBlock{Text="⠿",FontSize=22,HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center}};Canvas.SetLeft(dragHandle,f.Shape=="Desk"?38:86);Canvas.SetTop(dragHandle,f.Shape=="Desk"?-23:17);panel.Children.Add(dragHandle);AttachDrag(dragHandle,panel,f);}
  room.Children.Add(panel);}}
void EditFurniture(Furniture f){var dialog=new Window{Title=T("FurnitureOptions"),Width=400,Height=300,Owner=this,WindowStartupLocation=WindowStartupLocation.CenterOwner,Background=Ui.Surface};
 var panel=new StackPanel{Margin=new Thickness(18)};
 // The combo's index matches the shape array used when saving, including IndividualDesk at index
 // 2.
 var type=Ui.Combo(new[]{T("Tables"),T("Circles"),T("IndividualDesk"),T("Rows"),T("UShapes")},Array.IndexOf(new[]{"Table","Circle","Desk","Row","U"},f.Shape));
 var seats=Ui.Input(f.Seats.Count.ToString(),1);
 panel.Children.Add(Ui.Text(T("FurnitureOptions"),15));panel.Children.Add(type);
 panel.Children.Add(Ui.Text(T("SeatsPerCluster"),15));panel.Children.Add(seats);
 // Desk mode locks the count to one seat.
 Action seatMode=()=>{seats.IsEnabled=type.SelectedIndex!=2;if(type.SelectedIndex==2)seats.Text="1";};type.SelectionChanged+=(s,e)=>seatMode();seatMode();
 // Seat counts must be 1 to 40. Shrinking asks Ui.Confirm only when a seat that would be removed
 // has a student in it.
 panel.Children.Add(Ui.Button(T("SaveLayout"),()=>{int target;if(!int.TryParse(seats.Text,out target)||target<1||target>40)throw new Exception(T("LayoutBounds"));if(target<f.Seats.Count&&f.Seats.Skip(target).Any(s=>s.StudentId!="")&&!Ui.Confirm(T("RemoveOccupiedSeats")))return;
  // Seats are added or removed only at the end, so the remaining seats keep their students.
  f.Shape=new[]{"Table","Circle","Desk","Row","U"}[type.SelectedIndex];while(f.Seats.Count<target)f.Seats.Add(new Seat());if(f.Seats.Count>target)f.Seats.RemoveRange(target,f.Seats.Count-target);
  dirty=true;dialog.Close();Render();},true));
 dialog.Content=panel;dialog.ShowDialog();}
/// <summary>
/// Returns a seat's top-left inside its panel. Row shapes put 4 seats per line: seat 5 goes to
/// (72,70). U spreads seats along its left, bottom and right sides by their fraction of the way
/// along. For n=7, seat 3 is at 0.5, which lands on the bottom side at x≈80, y=145. Other shapes
/// use an ellipse starting at the top, so seat 0 is at (81,6).
/// </summary>
static void Position(string shape,int i,int n,out double x,out double y){if(shape=="Desk"){x=7;y=22;return;}if(shape=="Row"){x=20+(i%4)*52;y=30+(i/4)*40;return;}if(shape=="U"){double progress=n==1?.5:(double)i/(n-1);if(progress<.33){x=0;y=20+(progress/.33)*110;return;}if(progress<.67){x=((progress-.33)/.34)*160;y=145;return;}x=165;y=130-((progress-.67)/.33)*110;return;}double a=-Math.PI/2+2*Math.PI*i/n;x=81+100*Math.Cos(a);y=78+72*Math.Sin(a);}
/// <summary>
/// Returns the presets whose ClassId is empty or equals this classroom's Id. The other preset
/// methods read the combo's SelectedIndex against this list, so its order must match the combo.
/// </summary>
List<SeatingFavorite> FavoriteList(){return app.Repo.State.SeatingFavorites.Where(f=>f.ClassId==""||f.ClassId==classroom.Id).ToList();}
/// <summary>
/// If the current preset is not found, FindIndex gives -1 and the selection falls back to the first
/// item.
/// </summary>
void RefreshFavorites(){favorites.Items.Clear();foreach(SeatingFavorite item in FavoriteList())favorites.Items.Add(item.Name+(item.ClassId==""?" · "+T("EmptyLayout"):""));int index=FavoriteList().FindIndex(f=>f.Id==favoriteId);if(favorites.Items.Count>0)favorites.SelectedIndex=Math.Max(0,index);}
/// <summary>
/// A missing count above zero is reported after the layout has already loaded.
/// </summary>
void LoadFavorite(){if(favorites.SelectedIndex<0)return;if(dirty&&!Ui.Confirm(T("ReplaceLayout")))return;SeatingFavorite favorite=FavoriteList()[favorites.SelectedIndex];int missing;furniture=V2.LoadFavorite(favorite,classroom,out missing);favoriteId=favorite.Id;dirty=false;Render();if(missing>0)Ui.Notice(T("MissingPresetStudents")+": "+missing);}
void SaveFavorite(bool saveAs){SeatingFavorite current=app.Repo.State.SeatingFavorites.FirstOrDefault(f=>f.Id==favoriteId);if(!saveAs&&current!=null){
   // Overwriting keeps the preset's name, Id and ClassId and replaces only its furniture. The
   // fourth argument is whether the preset has a non-empty ClassId. The classroom's seating is
   // updated with the same save.
   if(!Ui.Confirm(T("OverwriteSeating")))return;SeatingFavorite preset=V2.Favorite(current.Name,classroom,furniture,current.ClassId!="");current.Furniture=preset.Furniture;classroom.Seating=Data.Copy(furniture);app.Save();dirty=false;RefreshFavorites();return;}
 // Preset names and scope are chosen explicitly in a modal dialog.
 var dialog=new Window{Title=T("SaveFavorite"),Width=460,Height=330,Owner=this,WindowStartupLocation=WindowStartupLocation.CenterOwner,Background=Ui.Surface};
 // The name starts as the current preset's name, which makes saving over it with the same scope
 // easy.
 var panel=new StackPanel{Margin=new Thickness(22)};TextBox name=Ui.Input(current==null?"":current.Name,1);CheckBox assignments=Ui.Check(T("IncludeAssignments"),true);
 panel.Children.Add(Ui.Text(T("FavoriteName"),18));panel.Children.Add(name);panel.Children.Add(assignments);panel.Children.Add(Ui.Text(T("FavoriteScopeHelp"),12,Ui.Muted));
 panel.Children.Add(Ui.Button(T("Save"),()=>{if(string.IsNullOrWhiteSpace(name.Text))throw new Exception(T("FavoriteName"));SeatingFavorite next=V2.Favorite(name.Text.Trim(),classroom,furniture,assignments.IsChecked==true);
 // A preset with the same name and ClassId is replaced, after confirmation, by the new one with
 // the old Id, so favoriteId and other references to it still work.
 SeatingFavorite old=app.Repo.State.SeatingFavorites.FirstOrDefault(f=>f.Name==next.Name&&f.ClassId==next.ClassId);if(old!=null){if(!Ui.Confirm(T("OverwriteSeating")))return;next.Id=old.Id;app.Repo.State.SeatingFavorites.Remove(old);}
 app.Repo.State.SeatingFavorites.Add(next);favoriteId=next.Id;classroom.Seating=Data.Copy(furniture);app.Save();dirty=false;RefreshFavorites();dialog.Close();},true));
 dialog.Content=panel;dialog.ShowDialog();}
void RenameFavorite(){if(favorites.SelectedIndex<0)return;SeatingFavorite favorite=FavoriteList()[favorites.SelectedIndex];string name=Ui.Prompt(T("FavoriteName"),favorite.Name,"");if(string.IsNullOrWhiteSpace(name))return;
 // Names must be unique only among listed presets with the same ClassId.
 if(FavoriteList().Any(f=>f.Id!=favorite.Id&&f.Name==name&&f.ClassId==favorite.ClassId))throw new Exception(T("NameAlreadyUsed"));favorite.Name=name;favoriteId=favorite.Id;app.Save();RefreshFavorites();}
void DeleteFavorite(){if(favorites.SelectedIndex<0)return;SeatingFavorite favorite=FavoriteList()[favorites.SelectedIndex];
 // favoriteId is cleared only when the deleted preset was the current one, so later saves do not
 // look for it.
 if(!Ui.Confirm(T("DeletePreset")))return;app.Repo.State.SeatingFavorites.Remove(favorite);if(favoriteId==favorite.Id)favoriteId="";app.Save();RefreshFavorites();}
/// <summary>
/// An open class display is reused and refreshed; otherwise a new window is built around an Image
/// that Publish fills.
/// </summary>
void ShowLayout(){if(classroomView!=null){classroomView.Show();Publish();return;}classroomImage=new Image{Stretch=Stretch.Uniform};
 // The Closed handler clears classroomView only if it still points at this window.
 var view=new Window{Title=T("Seating"),Width=1120,Height=780,Background=Ui.Surface};var panel=new DockPanel{Margin=new Thickness(20)};var room=Ui.Text(classroom.Name+" · "+T("Seating"),24);DockPanel.SetDock(room,Dock.Top);panel.Children.Add(room);panel.Children.Add(classroomImage);view.Content=panel;classroomView=view;view.Closed+=(s,e)=>{if(classroomView==view)classroomView=null;};Publish();app.ShowActivity(view,false);}
/// <summary>
/// The zoom transform is removed while drawing so the bitmap is always full size. presentation is
/// forced on so the editing controls are left out. The title reads the first child of the view's
/// DockPanel, which ShowLayout made the title text.
/// </summary>
void Publish(){var layoutTransform=room.LayoutTransform;room.LayoutTransform=Transform.Identity;if(classroomView!=null){var title=(TextBlock)((DockPanel)classroomView.Content).Children[0];SeatingFavorite current=app.Repo.State.SeatingFavorites.FirstOrDefault(f=>f.Id==favoriteId);title.Text=classroom.Name+" · "+(current==null?T("Seating"):current.Name);}bool wasLive=presentation;presentation=true;Render();
 // The room canvas is rendered directly, so every seat label comes from the same source as the on-screen plan.
 room.Measure(new Size(1200,780));room.Arrange(new Rect(0,0,1200,780));room.UpdateLayout();
 // Freeze happens before the bitmap is handed to the Image. Mode and zoom are restored before the
 // last Render, so the editor comes back with its controls.
 RenderTargetBitmap bitmap=new RenderTargetBitmap(1200,780,96,96,PixelFormats.Pbgra32);bitmap.Render(room);bitmap.Freeze();classroomImage.Source=bitmap;presentation=wasLive;room.LayoutTransform=layoutTransform;Render();}
/// <summary>
/// Picks the smaller of the width and height ratios, clamped to the slider's range. A 900×600
/// viewport gives min(0.75, 0.769)=0.75.
/// </summary>
void FitRoom(){if(roomScroll==null||roomScroll.ViewportWidth<=0||roomScroll.ViewportHeight<=0)return;zoom.Value=Math.Max(.35,Math.Min(1.8,Math.Min(roomScroll.ViewportWidth/1200,roomScroll.ViewportHeight/780)));}
void AttachDrag(UIElement handle,Canvas panel,Furniture f){Point anchor=default(Point);bool dragging=false;
 // A press selects the piece and captures the mouse, so the drag continues when the pointer leaves
 // the small handle.
 handle.MouseLeftButtonDown+=(s,e)=>{if(presentation)return;selected=f;selectedLabel.Text=T("SelectedFurniture")+" "+(furniture.IndexOf(f)+1);selecting=true;furnitureSize.Value=f.Scale;selecting=false;anchor=e.GetPosition(room);dragging=true;handle.CaptureMouse();e.Handled=true;};
 // The panel moves directly without a Render, and the anchor resets on each move so only the
 // change since the last event is applied. X stays between 0 and the canvas width minus the scaled
 // width; Y never goes above 65.
 handle.MouseMove+=(s,e)=>{if(!dragging)return;Point p=e.GetPosition(room);f.X=Math.Max(0,Math.Min(1200-(f.Shape=="Desk"?140:240)*f.Scale,f.X+p.X-anchor.X));f.Y=Math.Max(65,Math.Min(780-(f.Shape=="Desk"?86:190)*f.Scale,f.Y+p.Y-anchor.Y));anchor=p;Canvas.SetLeft(panel,f.X);Canvas.SetTop(panel,f.Y);dirty=true;};
 handle.MouseLeftButtonUp+=(s,e)=>{dragging=false;handle.ReleaseMouseCapture();};}
}
}
