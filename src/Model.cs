/*
 * Plain data classes for the saved application state. State holds the settings, classrooms, point
 * events, seating favourites and picker data, and each Classroom holds its students, teams,
 * presets, seating, lessons, rules and point balances. The classes have no behaviour, and every
 * field starts with a default, so a freshly constructed object is usable. Each class with an Id
 * field gets a new GUID string on construction.
 */
using System;
using System.Collections.Generic;

namespace ClassroomCompanion {
    /// <summary>
    /// Fields is an open string-to-string map, so per-student values need no schema change here.
    /// </summary>
    public class Student { public string Id=Guid.NewGuid().ToString(),Name="";public bool Absent;public Dictionary<string,string> Fields=new Dictionary<string,string>(); }
    public class Team { public string Id=Guid.NewGuid().ToString(),Name="",Color="#427CFF";public List<string> Members=new List<string>(); }
    public class GroupPreset { public string Id=Guid.NewGuid().ToString(),Name="";public List<Team> Groups=new List<Team>(); }
    /// <summary>
    /// Every lesson defaults to 08:00 to 09:00 with Week set to "Every". Day defaults to 0.
    /// </summary>
    public class Lesson { public int Day; public string Start="08:00",End="09:00",Week="Every"; }
    public class Seat { public string StudentId=""; }
    /// <summary>
    /// Scale starts at 1 so that new furniture is unscaled. A new piece also starts with no seats.
    /// </summary>
    public class Furniture { public string Id=Guid.NewGuid().ToString(),Shape="Table";public double X,Y,Angle,Scale=1;public List<Seat> Seats=new List<Seat>(); }
    /// <summary>
    /// At takes the local clock time when the event object is built. Undone and Reset are flags on
    /// the event itself, so the event is kept in the list.
    /// </summary>
    public class PointEvent { public string Id=Guid.NewGuid().ToString(),ClassId="",GroupId="",GroupName="",ActivityId="",Category="";public int Amount;public bool Undone,Reset;public DateTime At=DateTime.Now; public List<string> Recipients=new List<string>(),RecipientNames=new List<string>(); }
    public class Classroom {
        public string Id=Guid.NewGuid().ToString(),Name="";
        public bool GroupsDirty,GroupBySize;
        public List<Student> Students=new List<Student>();public List<Lesson> Lessons=new List<Lesson>();
        public List<Team> Groups=new List<Team>();public List<GroupPreset> Presets=new List<GroupPreset>();public List<Furniture> Seating=new List<Furniture>();
        /// <summary>
        /// ActivityId gets its own GUID separate from Id. GroupNumber defaults to 4.
        /// </summary>
        public string ActivityId=Guid.NewGuid().ToString();public List<Rule> PairRules=new List<Rule>();public List<Placement> Placements=new List<Placement>();public List<AttributeDefinition> Attributes=new List<AttributeDefinition>();public List<GroupCriterion> Criteria=new List<GroupCriterion>();public int GroupNumber=4;
        /// <summary>
        /// Both balance maps are keyed by string and start empty, so a missing key is distinct from
        /// a zero balance.
        /// </summary>
        public Dictionary<string,int> PointBalances=new Dictionary<string,int>(),GroupBalances=new Dictionary<string,int>();
        public string GroupBalanceActivity="";
    }
    public class Rule { public string A,B;public bool Together; }
    public class Placement { public string Student;public int Group; }
    public class Settings {
        /// <summary>
        /// WeekAStart holds a date as a yyyy-MM-dd string, not as a DateTime.
        /// </summary>
        public string Language="en",SelectedClass="",TeacherDisplay="",ActivityDisplay="";public string WeekAStart="2026-10-12";
        public bool AutoHide,IconsOnly,ToolbarCollapsed,PickerGroups,PickerSound,TimerMute,ToastSound,TimerVideoSound;
        public double ToolbarX=30,ToolbarY=30,ToolbarWidth=680,ToolbarScale=1;
        /// <summary>
        /// The default tool list holds eight entries in a fixed order.
        /// </summary>
        public List<string> Tools=new List<string>{"Picker","Timer","Points","Board","Groups","Seating","Classes","Settings"};
        public List<int> TimerPresets=new List<int>{60,120,300,600};public List<string> Categories=new List<string>{"Participation","Teamwork","Skills","Behavior"};
        public int PickerHideSeconds,TimerHideSeconds,GroupsHideSeconds;
        public double IdleOpacity=0.25;public string DockEdge="Floating";
        public bool PickerAnimated=true,PickerNoRepeat=true;
        public string TimerTheme="Ocean",TimerMedia="",TimerView="Popup";
        public int ToastSeconds=3;public bool ToastEnabled=true;
        public List<string> Palette=new List<string>{"#5575E8","#8C6AD8","#20A58D","#E8A649","#D96A91","#3896B1"};
        /// <summary>
        /// PointCardScale starts at .85 and DockPosition at .5.
        /// </summary>
        public double PointCardScale=.85,DockPosition=.5;
        public string PickerAudio="Applause",PickerCustomAudio="";public double PickerVolume=.65;
        public int PointsColumns=3;
        public string TimerBackground="",TimerMusic="Builtin",TimerAlarm="Bell",TimerCustomAlarm="";
        public double TimerMusicVolume=.25,TimerVideoVolume=.5,TimerAlarmVolume=.65;
        public bool AutoClassroomDisplay=true;
        public string AwardSound="Chime",DeductionSound="Buzzer";public double PointSoundVolume=.55;
    }
    public class State {
        /// <summary>
        /// Version starts at 3 for every newly constructed State.
        /// </summary>
        public int Version=3;
        public Settings Settings=new Settings();
        public List<Classroom> Classes=new List<Classroom>();
        public List<PointEvent> Events=new List<PointEvent>();
        public List<SeatingFavorite> SeatingFavorites=new List<SeatingFavorite>();
        public Dictionary<string,PickRound> PickerRounds=new Dictionary<string,PickRound>();
        public List<PickerEntry> PickerHistory=new List<PickerEntry>();
    }
}
