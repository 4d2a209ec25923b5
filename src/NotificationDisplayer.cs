/*
 * Downloads a text list of notifications, keeps the entries meant for the current platform whose
 * id is above the last one the player acknowledged, and shows them one at a time in a three-line
 * panel. Initialize starts the request. Update polls it every frame and retries on failure. Once
 * parsing sets fetched, Update hands over to UpdateNotifications, which shows the head of the
 * queue when the menu allows it. The OK button stores the shown id in PlayerPrefs under
 * INGAME_NOTIFICATION and moves to the next entry. That stored id is the state kept between
 * launches.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class NotificationDisplayer : MonoBehaviour {

    protected WWW www;
    /// <summary>
    /// Set when parsing finishes; from then on Update stops polling the request and only drives the
    /// display.
    /// </summary>
    protected bool fetched;

    /// <summary>
    /// True when no acknowledged id was stored yet; on that run nothing is queued, and only the
    /// highest matching id is recorded.
    /// </summary>
    protected bool firstTime;

    /// <summary>
    /// Pending notifications in file order; the first node is the one on screen and the one every
    /// button acts on.
    /// </summary>
    protected LinkedList<Notification> notificationList = new LinkedList<Notification>();

    public SpriteText line1;
    public SpriteText line2;
    public SpriteText line3;

    public PixelButton OKButton;
    public PixelButton URLButton;
    public PixelButton NotNowButton;

    public GameObject displayOnOff;


    public StartMenu menu;

    public void Initialize(StartMenu menu)
    {
        // Update polls this request for isDone, so Initialize must run before anything can be
        // parsed or shown.
        www = new WWW("http://notifications.example/notifications/notifications.txt");

        this.OKButton.Initialize(new StartMenu.Action(this.NotificationRead));
        this.URLButton.Initialize(new StartMenu.Action(this.GoToURL));
        this.NotNowButton.Initialize(new StartMenu.Action(this.NotNow));
        this.menu = menu;
    }

    void Update()
    {
        if(this.fetched)
        {
            UpdateNotifications();
        }
        else if(this.www != null && this.www.isDone)
        {
            try
            {
                // A failed download is replaced by a fresh request, and so is an exception while
                // parsing; fetching repeats until one succeeds, with no limit on attempts.
                if (this.www.error != null)
                {
                    this.www = new WWW("http://notifications.example/notifications/notifications.txt");
                }
                else
                {
                    ParseNotifications(this.www.text);
                }
            }
            catch (Exception)
            {
                this.www = new WWW("http://notifications.example/notifications/notifications.txt");
            }
        }
    }

    protected void ParseNotifications(string text)
    {
        // Write 0 when the key is absent so the id comparisons below always have a stored value to
        // read.
        firstTime = !PlayerPrefs.HasKey("INGAME_NOTIFICATION");

        if(firstTime)
        {
            PlayerPrefs.SetInt("INGAME_NOTIFICATION", 0);
        }

        // Each line is one entry with ';' separated fields: a platform letter at the start of
        // field 0, an integer id, the message with '|' between its lines, and an optional URL. For
        // example, "G;7;New level|available" on Android gives id 7, two message lines and no URL.
        string[] notifications = text.Split(new char[]{'\n'});

        foreach (string notification in notifications)
        {

            try
            {
                if (notification.StartsWith("%"))
                {
                    continue; // comment
                }
                if ((notification.StartsWith("A") ||
                    (notification.StartsWith("I") && Application.platform == RuntimePlatform.IPhonePlayer) ||
                    (notification.StartsWith("G") && Application.platform == RuntimePlatform.Android) ||
                    (notification.StartsWith("W") && (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)) ||
                    (notification.StartsWith("D") && (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor || PlayerPrefs.HasKey("DEBUG")))))
                {

                    string[] notificationParts = notification.Split(new char[] { ';' });


                    // A line with too few fields or a non-numeric id throws here; the empty catch
                    // below skips it silently.
                    int id = int.Parse(notificationParts[1]);
                    string[] message = notificationParts[2].Split(new char[]{'|'});
                    string url = notificationParts.Length >= 4 ? notificationParts[3] : null;

                    // The stored value is not changed while parsing after the first run, so every
                    // newer id is queued in file order. On a first run the stored id climbs
                    // instead: ids 3, 5, 4 leave it at 5.
                    if(id > PlayerPrefs.GetInt("INGAME_NOTIFICATION"))
                    {
                        if(firstTime)
                        {
                            PlayerPrefs.SetInt("INGAME_NOTIFICATION", id);
                        }
                        else
                        {
                            notificationList.AddLast(new Notification(id, message, url));
                        }
                    }

                }
            }
            catch(Exception)
            {

            }

        }

        this.fetched = true;
    }

    protected void UpdateNotifications()
    {
        // The panel-active check makes this fill the panel once per notification, not every frame.
        // It waits until the menu's first choice is made and no help page is open.
        if (!displayOnOff.active && notificationList.Count != 0 && menu.firstChoiceMade && !menu.showingHelpPage)
        {
            Notification notification = notificationList.First.Value;

            displayOnOff.SetActiveRecursively(true);
            // Menu buttons stay off while the panel is up; NotificationRead turns them back on
            // when the queue empties, and NotNow does so as well.
            this.menu.disableAllButtons();

            // A one-line message goes on the middle line. Longer messages fill from the top, and
            // any lines after the third are dropped.
            if(notification.message.Length == 1)
            {
                line1.Text = string.Empty;
                line2.Text = notification.message[0];
                line3.Text = string.Empty;
            }
            else
            {
                line1.Text = notification.message[0];
                line2.Text = notification.message[1];
                line3.Text = notification.message.Length >= 3 ? notification.message[2] : string.Empty;
            }

            // The URL button appears only when the entry had a fourth field.
            URLButton.gameObject.SetActiveRecursively(notification.url != null);
        }
    }

    public void NotificationRead()
    {
        displayOnOff.SetActiveRecursively(false);

        Notification notification = notificationList.First.Value;

        // The stored id becomes this entry's id, so on the next launch only entries with larger
        // ids are queued.
        PlayerPrefs.SetInt("INGAME_NOTIFICATION", notification.id);
        notificationList.RemoveFirst();

        if(notificationList.Count == 0)
        {
            this.menu.enableAllButtons();
        }
        else
        {
            UpdateNotifications();
        }
    }

    public void GoToURL()
    {
        Application.OpenURL(notificationList.First.Value.url);
    }

    public void NotNow()
    {
        this.menu.enableAllButtons();
        // Deactivating the whole object stops Update, so the rest of the queue is not shown this
        // session and their ids are not stored.
        this.gameObject.SetActiveRecursively(false);
    }

    protected class Notification
    {
        public string[] message;
        public string url;
        public int id;

        public Notification(int id, string[] message, string url)
        {
            this.id = id;
            this.message = message;
            this.url = url;
        }
    }
}
