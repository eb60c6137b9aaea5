// Stand-in for the local notifications plug-in (class LocalNotification): it records the scheduled notifications in memory; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotification
{
    // A button shown with a notification.
    public class Action
    {
        public Action(string identifier, string title) { Identifier = identifier; Title = title; }
        public string Identifier { get; private set; }
        public string Title { get; private set; }
    }

    // One scheduled notification, as it was sent.
    public class Scheduled
    {
        public int Id;
        public DateTime FireTime;
        public string Title;
        public string Message;
        public Color32 BackgroundColor;
        public bool Sound;
        public bool Vibrate;
        public bool Lights;
        public string BigIcon;
        public string SoundName;
        public string Channel;
        public Action[] Actions;
    }

    static readonly Dictionary<int, Scheduled> scheduled = new Dictionary<int, Scheduled>();

    // The notifications waiting to fire, by id; a new one with the same id replaces the old.
    public static IList<Scheduled> Pending
    {
        get { return new List<Scheduled>(scheduled.Values); }
    }

    public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, params Action[] actions)
    {
        scheduled[id] = new Scheduled
        {
            Id = id, FireTime = DateTime.Now + delay, Title = title, Message = message, BackgroundColor = bgColor,
            Sound = sound, Vibrate = vibrate, Lights = lights, BigIcon = bigIcon, SoundName = soundName, Channel = channel, Actions = actions,
        };
    }

    public static void ClearNotifications()
    {
        scheduled.Clear();
    }
}
