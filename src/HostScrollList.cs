/*
 * Runs the join-game screen: it polls the master server's host list, filters it, pings the hosts
 * near the selection and shows a scrolling window of them in the fixed rows of entryList, with a
 * halo on the selected one. Update drives it each frame: it refreshes the message flags, cleans
 * the text fields and handles the arrow and Return keys. Unless the IP field is open, it then
 * calls RefreshList and RefreshPings. hostList is the shared state: RefreshList merges poll
 * results into it by game name, RefreshPings may move slow hosts into blackList, and currentPos
 * indexes it. FocusOnCurrentSelection turns currentPos into a halo row and a first visible index
 * for ShiftList. Update reads menu, so Initialize has to run before the first Update.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class HostScrollList : MonoBehaviour
{
    /// <summary>
    /// Pairs a polled host with its ping bookkeeping. marked is the flag RefreshList uses to find
    /// hosts missing from the latest poll; new entries start marked so they survive the sweep on
    /// the pass that adds them.
    /// </summary>
    protected class PingableHostData
    {
        public HostData hostData;
        public Ping ping;
        /// <summary>
        /// Time.time when the current ping was started; RefreshPings counts PING_REPEAT_TIME from
        /// here before pinging again or giving up on an unanswered ping.
        /// </summary>
        public float pingBirth;
        /// <summary>
        /// True once any ping result has been stored in lastPing; ShiftList shows a ping only then.
        /// </summary>
        public bool alreadyPinged;
        /// <summary>
        /// True while a ping started by RefreshPings has not been read back yet.
        /// </summary>
        public bool newPingRunning;
        public int lastPing;
        /// <summary>
        /// Consecutive slow pings: set to 1 on each fresh ping and raised on each retry after a
        /// result above PING_TRESHOLD; the third slow result blacklists the host.
        /// </summary>
        public int pingsDone;

        public bool marked;

        public PingableHostData(HostData host)
        {
            hostData = host;
            marked = true;
        }
    }

    public const float BANISH_DURATION = 5;

    /// <summary>
    /// Server with ping > PING_TRESHOLD will be blacklisted.
    /// </summary>
    public const int PING_TRESHOLD = 100;
    /// <summary>
    /// Time between 2 ping tries.
    /// </summary>
    public const float PING_REPEAT_TIME = 3;

    /// <summary>
    /// Seconds between two polls in RefreshList; FAST_REFRESH_DELAY replaces it when the last poll
    /// returned no hosts, so an empty list is retried sooner.
    /// </summary>
    private const float REFRESH_DELAY = 0.5f;
    private const float FAST_REFRESH_DELAY = 0.2f;

    public ButtonSprite upButton;
    public ButtonSprite downButton;
    public ButtonSprite joinButton;
    public ButtonSprite ipButton;
    public ButtonSprite filterButton;
    public ButtonSprite carrotButton;
    public ButtonSprite deathmatchButton;
    public ButtonSprite createGameInsteadButton;
    public ButtonSprite refreshButton;

    /// <summary>
    /// Visible rows; only the first five get click handlers in Initialize, one per SelectEntryN
    /// method.
    /// </summary>
    public HostEntry[] entryList;

    public Transform selectionHalo;
    public GameObject notConnectedMessage;
    public GameObject noGameAvailableMessage;

    public UITextField ipTextField;
    public UITextField nameFilterTextField;

    public GameObject titleBar;

    protected StartMenu menu;

    protected bool displayNotConnectedMessage = false;
    protected bool displayNoGameAvailable = false;
    protected bool showingIP = false;
    protected bool showingNameFilter = false;
    protected bool connected = false;

    /// <summary>
    /// Index of the selected host in hostList; currentRowSelected is the row the halo sits on, so
    /// currentPos - currentRowSelected is the hostList index shown in the first row.
    /// </summary>
    protected int currentPos;
    protected int currentRowSelected;

    protected bool carrotFilterOn = true;
    protected bool deathmatchFilterOn = true;

    /// <summary>
    /// Kept equal to hostList[currentPos], or null when the list is empty; JoinSelectedGame and the
    /// Return key read it.
    /// </summary>
    protected PingableHostData currentHost = null;
    /// <summary>
    /// Game names dropped after repeated slow pings; CheckGame rejects them until ClearBlackList
    /// empties the list.
    /// </summary>
    protected List<string> blackList = new List<string>();
    protected List<PingableHostData> hostList = new List<PingableHostData>();

    /// <summary>
    /// Makes the limited-connectivity warning in CheckGame appear once per instance; nothing shown
    /// here resets it.
    /// </summary>
    protected bool limitedConnectionAlreadyDisplayed = false;

    /// <summary>
    /// Stays empty until ToggleNameFilter first loads the saved filter.
    /// </summary>
    private string nameFilter = string.Empty;

    #region Mono

    /// <summary>
    /// Wires the buttons to this component and restores the saved mode filters. Each mode button's
    /// sprite uses animation 1 for on and 0 for off, set both as its default and played now so the
    /// stored state shows at once.
    /// </summary>
    public void Initialize(StartMenu menu)
    {
        // StartMenu.Awake stores both mode filters as on when they are missing, so a first launch
        // lists every game.
        carrotFilterOn = PlayerPrefs.GetInt("CARROT_FILTER_ON") == 1;
        deathmatchFilterOn = PlayerPrefs.GetInt("DEATHMATCH_FILTER_ON") == 1;

        upButton.Initialize(menu, MoveUp);
        downButton.Initialize(menu, MoveDown);
        joinButton.Initialize(menu, JoinSelectedGame);
        ipButton.Initialize(menu, ToggleIP);
        filterButton.Initialize(menu, ToggleNameFilter);
        carrotButton.Initialize(menu, ToggleCarrotFilter);
        deathmatchButton.Initialize(menu, ToggleDeathmatchFilter);
        carrotButton.packedSprite.defaultAnim = carrotFilterOn ? 1 : 0;
        carrotButton.packedSprite.playAnimOnStart = true;
        carrotButton.packedSprite.PlayAnim(carrotFilterOn ? "On" : "Off");
        deathmatchButton.packedSprite.defaultAnim = deathmatchFilterOn ? 1 : 0;
        deathmatchButton.packedSprite.playAnimOnStart = true;
        deathmatchButton.packedSprite.PlayAnim(deathmatchFilterOn ? "On" : "Off");
        createGameInsteadButton.Initialize(menu, menu.CreateInstead);
        // The refresh button clears the blacklist, which also forces an immediate poll.
        refreshButton.Initialize(menu, ClearBlackList);

        displayNotConnectedMessage = !Connection.GetConnection().masterServerManager.ready;

        ipTextField.gameObject.SetActiveRecursively(false);
        nameFilterTextField.gameObject.SetActiveRecursively(false);

        this.menu = menu;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            nameFilterTextField.transform.Translate(0, 6.1f, 0);
        }

        // Each row's background button selects the host shown in that row; the length checks allow
        // fewer than five rows.
        if (entryList.Length >= 1) entryList[0].background.Initialize(menu, SelectEntry0);
        if (entryList.Length >= 2) entryList[1].background.Initialize(menu, SelectEntry1);
        if (entryList.Length >= 3) entryList[2].background.Initialize(menu, SelectEntry2);
        if (entryList.Length >= 4) entryList[3].background.Initialize(menu, SelectEntry3);
        if (entryList.Length >= 5) entryList[4].background.Initialize(menu, SelectEntry4);
    }

    /// <summary>
    /// Requests a fresh host list only if the master server is already ready; ShiftList(0) then
    /// fills the rows from the still-empty hostList, which empties them and disables both arrows.
    /// </summary>
    public void Awake()
    {
        if (Connection.GetConnection().masterServerManager.ready)
        {
            MasterServer.ClearHostList();
            MasterServer.RequestHostList("BloodyBunnies");
        }
        ShiftList(0);
    }

    public void Update()
    {
        // Recomputed every frame so the not-connected message follows the master server's state.
        displayNotConnectedMessage = !Connection.GetConnection().masterServerManager.ready;

        FocusOnTextField();
        UpdateIPFromField();
        UpdateNameFilterFromField();

        // Keys wait while the camera moves sideways, so the Return that brought the menu here is not taken again.
        if (menu.currentPosition == 2 && !((MenuCameraScript)menu.cam.GetComponent(typeof(MenuCameraScript))).IsMovingHorizontally())
        {
            if (Input.GetKeyDown(KeyCode.DownArrow)) MoveDown();
            if (Input.GetKeyDown(KeyCode.UpArrow)) MoveUp();
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Return joins the typed IP or the selected host; with neither, it falls back to
                // creating a game.
                if (showingIP || currentHost != null)
                    JoinSelectedGame();
                else
                    menu.CreateInstead();
            }
        }

        // The create-game button appears only when there is nothing to join and the IP field is
        // closed; the not-connected message outranks the no-game message, and the open IP field
        // hides both.
        createGameInsteadButton.gameObject.SetActiveRecursively((displayNoGameAvailable || displayNotConnectedMessage) && !showingIP);
        createGameInsteadButton.buttonEnabled = createGameInsteadButton.gameObject.active;
        if (displayNoGameAvailable || displayNotConnectedMessage || showingIP) selectionHalo.gameObject.SetActiveRecursively(false);
        notConnectedMessage.SetActiveRecursively(displayNotConnectedMessage && !showingIP);
        noGameAvailableMessage.SetActiveRecursively(displayNoGameAvailable && !displayNotConnectedMessage && !showingIP);

        // With the IP field open the list is neither polled nor pinged, so it stays hidden until
        // ToggleIP closes the field.
        if (showingIP) return;
        RefreshList();
        RefreshPings();
    }
    #endregion


    /// <summary>
    /// Hides every row and the halo when the master server cannot be reached.
    /// </summary>
    public void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        displayNotConnectedMessage = true;
        HideList();
    }

    /// <summary>
    /// Only the first HostListReceived triggers a refresh here; RefreshList still applies its own
    /// delay, and later lists are picked up through Update.
    /// </summary>
    public void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if (msEvent == MasterServerEvent.HostListReceived && !connected)
        {
            connected = true;
            RefreshList();
        }
    }

    #region Buttons stuff
    /// <summary>
    /// Moves the selection one host up, re-places the window and pings hosts near the new position;
    /// it does nothing at the first host.
    /// </summary>
    public void MoveUp()
    {
        if (currentPos > 0)
        {
            currentPos--;
            currentHost = hostList[currentPos];
            FocusOnCurrentSelection(true);
            RefreshPings();
        }
    }

    /// <summary>
    /// Moves the selection one host down; it does nothing at the last host.
    /// </summary>
    public void MoveDown()
    {
        if (currentPos < hostList.Count - 1)
        {
            currentPos++;
            currentHost = hostList[currentPos];
            FocusOnCurrentSelection(true);
            RefreshPings();
        }
    }

    /// <summary>
    /// Row N shows hostList index currentPos - currentRowSelected + N. Example: currentPos 7 with
    /// the halo on row 2 puts host 5 in row 0, so clicking row 0 selects 5 and row 4 selects 9.
    /// Clicks on rows past the end of the list are ignored.
    /// </summary>
    public void SelectEntry0()
    {
        if (currentPos - currentRowSelected >= hostList.Count) return;
        currentPos = currentPos - currentRowSelected;
        currentHost = hostList[currentPos];
        FocusOnCurrentSelection(true);
        RefreshPings();
    }

    /// <summary>
    /// Rows 1 to 4 repeat SelectEntry0 with offsets 1 to 4.
    /// </summary>
    public void SelectEntry1()
    {
        if (currentPos - currentRowSelected + 1 >= hostList.Count) return;
        currentPos = currentPos - currentRowSelected + 1;
        currentHost = hostList[currentPos];
        FocusOnCurrentSelection(true);
        RefreshPings();
    }

    public void SelectEntry2()
    {
        if (currentPos - currentRowSelected + 2 >= hostList.Count) return;
        currentPos = currentPos - currentRowSelected + 2;
        currentHost = hostList[currentPos];
        FocusOnCurrentSelection(true);
        RefreshPings();
    }

    public void SelectEntry3()
    {
        if (currentPos - currentRowSelected + 3 >= hostList.Count) return;
        currentPos = currentPos - currentRowSelected + 3;
        currentHost = hostList[currentPos];
        FocusOnCurrentSelection(true);
        RefreshPings();
    }

    public void SelectEntry4()
    {
        if (currentPos - currentRowSelected + 4 >= hostList.Count) return;
        currentPos = currentPos - currentRowSelected + 4;
        currentHost = hostList[currentPos];
        FocusOnCurrentSelection(true);
        RefreshPings();
    }

    /// <summary>
    /// Switches direct-IP entry on or off, first closing the name filter so only one text field is
    /// open. Opening it hides the rows and disables both arrows; closing it asks RefreshList to
    /// rebuild the list, subject to its delay.
    /// </summary>
    public void ToggleIP()
    {
        if (showingNameFilter)
        {
            showingNameFilter = !showingNameFilter;
            filterButton.SetStyle((showingNameFilter ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Inactive));
            nameFilterTextField.gameObject.SetActiveRecursively(showingNameFilter);
        }

        showingIP = !showingIP;
        EnableDisableRowButtons();
        ipButton.SetStyle((showingIP ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Inactive));
        ipTextField.gameObject.SetActiveRecursively(showingIP);

        if (showingIP)
        {
            HideList();
            upButton.Enable(false); upButton.SetStyle(StartMenu.ButtonStyle.Disabled);
            downButton.Enable(false); downButton.SetStyle(StartMenu.ButtonStyle.Disabled);
        }
        else RefreshList();
    }

    /// <summary>
    /// Row buttons are clickable only while the IP field is closed.
    /// </summary>
    protected void EnableDisableRowButtons()
    {
        foreach (HostEntry hostEntry in entryList)
        {
            hostEntry.background.Enable(!showingIP);
        }
    }

    /// <summary>
    /// Mirror of ToggleIP for the name filter, closing the IP field first. Opening the filter
    /// clears the blacklist, which forces an immediate refresh, so hosts dropped for slow pings are
    /// listed again if they pass CheckGame.
    /// </summary>
    public void ToggleNameFilter()
    {
        if (showingIP)
        {
            showingIP = !showingIP;
            EnableDisableRowButtons();
            ipButton.SetStyle((showingIP ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Inactive));
            ipTextField.gameObject.SetActiveRecursively(showingIP);
        }

        showingNameFilter = !showingNameFilter;
        if (showingNameFilter) ClearBlackList();
        filterButton.SetStyle((showingNameFilter ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Inactive));
        nameFilterTextField.gameObject.SetActiveRecursively(showingNameFilter);

        // The saved filter is loaded the first time the filter opens, while nameFilter is still
        // empty.
        if (nameFilter == string.Empty)
        {
            nameFilter = PlayerPrefs.GetString("NAME_FILTER");
            nameFilterTextField.Text = nameFilter;
        }
        // When opening, ClearBlackList's refresh has already pushed nextRefreshTime ahead, so this
        // call does nothing then and the filter text applies on a later poll.
        RefreshList();
    }

    /// <summary>
    /// Saves the new state at once; the list changes on the next timed RefreshList, which leaves
    /// filtered-out hosts unmarked so they are swept away.
    /// </summary>
    public void ToggleCarrotFilter()
    {
        carrotFilterOn = !carrotFilterOn;
        carrotButton.packedSprite.PlayAnim(carrotFilterOn ? "On" : "Off");
        PlayerPrefs.SetInt("CARROT_FILTER_ON", carrotFilterOn ? 1 : 0);
    }

    /// <summary>
    /// Same as ToggleCarrotFilter, for deathmatch games.
    /// </summary>
    public void ToggleDeathmatchFilter()
    {
        deathmatchFilterOn = !deathmatchFilterOn;
        deathmatchButton.packedSprite.PlayAnim(deathmatchFilterOn ? "On" : "Off");
        PlayerPrefs.SetInt("DEATHMATCH_FILTER_ON", deathmatchFilterOn ? 1 : 0);
    }

    /// <summary>
    /// Places the halo and the visible window around currentPos. With rows = entryList.Length,
    /// firstHalf = rows / 2 and secondHalf = rows - firstHalf - 1; for five rows both are 2. The
    /// join button is enabled exactly when some host exists.
    /// </summary>
    public void FocusOnCurrentSelection(bool refresh)
    {
        if (hostList.Count > 0)
        {
            selectionHalo.gameObject.SetActiveRecursively(true);
            joinButton.SetStyle(StartMenu.ButtonStyle.Inactive);
            joinButton.Enable(true);
        }
        else
        {
            selectionHalo.gameObject.SetActiveRecursively(false);
            joinButton.SetStyle(StartMenu.ButtonStyle.Disabled);
            joinButton.Enable(false);
        }

        int firstHalf = entryList.Length / 2;
        int secondHalf = (entryList.Length - firstHalf - 1);

        // Near the top, or when every host fits, the list starts at 0 and the halo sits on row
        // currentPos.
        if (currentPos < firstHalf || hostList.Count <= entryList.Length)
        {
            MoveSelectionHalo(currentPos);
            if (refresh) ShiftList(0);
        }
        else if (currentPos >= hostList.Count - secondHalf)
        {
            // Near the bottom the last rows show the end of the list. Example: 10 hosts, 5 rows,
            // currentPos 9 puts the halo on row 5 - 1 = 4 and starts the list at 5.
            MoveSelectionHalo(entryList.Length - (hostList.Count - currentPos));
            if (refresh) ShiftList((hostList.Count - entryList.Length));
        }
        else
        {
            // In the middle the halo stays on row firstHalf and the window scrolls; currentPos 5
            // of 10 gives halo row 2 and first index 3. This branch shifts even when refresh is
            // false.
            MoveSelectionHalo(firstHalf);
            ShiftList(currentPos - firstHalf);
        }
    }

    /// <summary>
    /// Records the halo's row and moves the halo by the difference to that row's world x and y,
    /// leaving z unchanged; index has to be a valid entryList index.
    /// </summary>
    protected void MoveSelectionHalo(int index)
    {
        currentRowSelected = index;
        selectionHalo.Translate(entryList[index].transform.position.x - selectionHalo.position.x,
                                entryList[index].transform.position.y - selectionHalo.position.y, 0);
    }


    /// <summary>
    /// Fills the rows with consecutive hosts starting at hostList index index and empties rows past
    /// the end. The arrows are disabled at the first or last host and on an empty list.
    /// </summary>
    public void ShiftList(int index)
    {
        upButton.Enable((currentPos != 0 && hostList.Count != 0));
        upButton.SetStyle((currentPos != 0 && hostList.Count != 0) ? StartMenu.ButtonStyle.Inactive : StartMenu.ButtonStyle.Disabled);
        downButton.Enable((currentPos != hostList.Count - 1 && hostList.Count != 0));
        downButton.SetStyle((currentPos != hostList.Count - 1 && hostList.Count != 0) ? StartMenu.ButtonStyle.Inactive : StartMenu.ButtonStyle.Disabled);
        foreach (HostEntry hostEntry in entryList)
        {
            if (index < hostList.Count)
            {
                hostEntry.SetHost(hostList[index].hostData);
                // A row shows a ping only once a result exists for that host.
                if (hostList[index].alreadyPinged) hostEntry.SetPing(hostList[index].lastPing);
            }
            else
                hostEntry.Empty();
            index++;
        }
    }

    /// <summary>
    /// Merges the latest master-server poll into hostList at most once per delay and only while the
    /// master server is ready. Mark and sweep: every host is unmarked, each polled game that passes
    /// CheckGame is matched by gameName and marked or added new, and unmarked entries are removed.
    /// A host that now fails CheckGame is therefore removed too, even if the server still lists it.
    /// </summary>
    public void RefreshList()
    {
        if (Time.time > nextRefreshTime && Connection.GetConnection().masterServerManager.ready)
        {
            foreach (PingableHostData phd in hostList)
            {
                phd.marked = false;
            }
            HostData[] newHostList = MasterServer.PollHostList();
            for (int i = 0; i < newHostList.Length; ++i)
            {
                if (CheckGame(newHostList[i]))
                {
                    bool newData = true;
                    foreach (PingableHostData phd in hostList)
                    {
                        if (phd.hostData.gameName == newHostList[i].gameName)
                        {
                            newData = false;
                            phd.marked = true;
                            break;
                        }
                    }
                    if (newData)
                    {
                        hostList.Add(new PingableHostData(newHostList[i]));
                    }
                }
            }
            for (int i = 0; i < hostList.Count; ++i)
            {
                if (!hostList[i].marked)
                {
                    hostList.RemoveAt(i);
                    --i;
                    // Each removal pulls the selection back by one, stopping at 0, which keeps
                    // currentPos inside the shortened list.
                    if (currentPos > 0) currentPos--;
                }
            }

            if (hostList.Count != 0)
            {
                currentHost = hostList[currentPos];
                displayNotConnectedMessage = false;
                displayNoGameAvailable = false;
            }
            else
            {
                currentHost = null;
                displayNoGameAvailable = true;
                selectionHalo.gameObject.SetActiveRecursively(false);
            }
            // Re-places the halo and redraws the rows from the merged list.
            FocusOnCurrentSelection(true);

            nextRefreshTime = Time.time + REFRESH_DELAY;
            if (newHostList.Length == 0)
                nextRefreshTime = Time.time + FAST_REFRESH_DELAY;
            // Requests the next list now so PollHostList has newer data by the next refresh.
            MasterServer.RequestHostList("BloodyBunnies");
        }
    }
    #endregion

    /// <summary>
    /// Starts at 0, so the first Update with a ready master server refreshes at once;
    /// ClearBlackList sets it into the past to force a refresh.
    /// </summary>
    private float nextRefreshTime;

    /// <summary>
    /// Decides whether a polled game may be listed, from details GamePublicName reads out of its
    /// game name. It rejects, in order: blacklisted names, creators not containing the name filter
    /// (case-insensitive, only while the filter is open), disabled modes, more than six players in
    /// total, full games and unreachable NAT pairings. Any GameNameException also rejects the game.
    /// </summary>
    protected bool CheckGame(HostData hostData)
    {
        string gameName = hostData.gameName;
        //  Check black list
        foreach (string blackGame in blackList)
        {
            if (blackGame == gameName)
                return false;
        }
        try
        {
            // Check name filter
            string creatorName = GamePublicName.GetCreatorName(gameName);
            if (showingNameFilter && !creatorName.ToLower().Contains(nameFilter.ToLower()))
                return false;

            // Check playing mode
            ActualGame.GameMode gameMode = GamePublicName.GetGameMode(gameName);
            if (gameMode == ActualGame.GameMode.DeathMatch && !deathmatchFilterOn)
                return false;
            if (gameMode == ActualGame.GameMode.CarrotHunt && !carrotFilterOn)
                return false;

            // Results are discarded; any GameNameException they raise rejects the game through the
            // catch below.
            GamePublicName.GetMapId(gameName);
            GamePublicName.GetTimeLimit(gameName);
            GamePublicName.GetKillLimit(gameName);

            // Check player count filter
            int aiPlayersCount = GamePublicName.GetAIPlayerCount(gameName);
            int localPlayers = GamePublicName.GetLocalPlayerCount(gameName);
            int guestPlayers = GamePublicName.GetGuestPlayerCount(gameName);
            if (localPlayers + guestPlayers + aiPlayersCount > 6)
            {
                Debug.LogError("Wrong number of players : " + gameName);
                return false;
            }

            // Full once connectedPlayers reaches guestPlayers + 1; with 2 guest slots the game is
            // rejected at 3 connected players.
            if (hostData.connectedPlayers >= guestPlayers + 1)
                return false;

            ConnectionTester.NetworkAccessibility netAccess = GamePublicName.GetNetworkAccessibility(gameName);

            // Public and full-access hosts are always accepted. A port-restricted host is refused
            // when this machine has no public address and is behind a symmetric NAT; a
            // symmetric-NAT host is refused when this machine has no public address and its NAT is
            // symmetric or port-restricted. Other values are accepted.
            switch (netAccess)
            {
                case ConnectionTester.NetworkAccessibility.PublicAddress:
                    break;

                case ConnectionTester.NetworkAccessibility.FullAccessNAT:
                    break;

                case ConnectionTester.NetworkAccessibility.PortRestrictedNAT:
                    if (!ConnectionTester.publicAddress && ConnectionTester.natStatus == ConnectionTester.NATStatus.Symmetric)
                    {
                        if (!limitedConnectionAlreadyDisplayed)
                        {
                            Connection.GetConnection().DisplayHudMessage("Warning: limited connectivity,", new Color(1.0f, 0.5f, 0f));
                            Connection.GetConnection().DisplayHudMessage("  some games are not reachable", new Color(1.0f, 0.5f, 0f));
                            limitedConnectionAlreadyDisplayed = true;
                        }
                        return false; // Connection to this game is impossible
                    }
                    break;

                case ConnectionTester.NetworkAccessibility.SymmetricNAT:
                    if (!ConnectionTester.publicAddress)
                    {
                        if (ConnectionTester.natStatus == ConnectionTester.NATStatus.Symmetric
                            || ConnectionTester.natStatus == ConnectionTester.NATStatus.PortRestricted)
                        {
                            if (!limitedConnectionAlreadyDisplayed)
                            {
                                Connection.GetConnection().DisplayHudMessage("Warning: limited connectivity,", new Color(1.0f, 0.5f, 0f));
                                Connection.GetConnection().DisplayHudMessage("  some games are not reachable", new Color(1.0f, 0.5f, 0f));
                                limitedConnectionAlreadyDisplayed = true;
                            }
                            return false; // Connection to this game is impossible
                        }
                    }
                    break;
            }
        }
        catch (GamePublicName.GameNameException ex)
        {
            Debug.LogError("Game name (" + gameName + ")error : " + ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Deactivates every row and the halo.
    /// </summary>
    protected void HideList()
    {
        foreach (HostEntry hostEntry in entryList)
        {
            hostEntry.gameObject.SetActiveRecursively(false);
        }
        selectionHalo.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Pings hosts within entryList.Length of currentPos and turns finished pings into lastPing
    /// values or blacklist entries. Nothing is pinged while the name filter is open.
    /// </summary>
    protected void RefreshPings()
    {
        if (showingNameFilter) return;

        bool hasChanged = false;
        // Window is currentPos - rows up to, not including, currentPos + rows, clipped to the
        // list; 5 rows, currentPos 7 and 20 hosts check indices 2 to 11.
        for (int i = Mathf.Max(0, currentPos - entryList.Length);
            i < Mathf.Min(hostList.Count, currentPos + entryList.Length); ++i)
        {
            PingableHostData data = hostList[i];
            // A host with a stored result and no retry running is left alone for PING_REPEAT_TIME
            // after its last ping started.
            if (data.alreadyPinged && !data.newPingRunning
                && Time.time < data.pingBirth + PING_REPEAT_TIME)
                continue;

            Ping ping = data.ping;
            // A ping still inside its time window is read once done; a missing or older ping falls
            // to the else branch and is replaced.
            if (ping != null && Time.time < (data.pingBirth + PING_REPEAT_TIME))
            {
                if (ping.isDone)
                {
                    data.lastPing = ping.time;
                    data.alreadyPinged = true;
                    data.newPingRunning = false;
                    if (ping.time > PING_TRESHOLD)
                    {
                        // bad connection: add to black list
                        if (data.pingsDone >= 3)
                        {
                            // Third slow result in a row: the counter goes 1, retry as 2, retry as
                            // 3, then blacklisted here. The selection moves back one if it was
                            // past the new end, and currentHost is reset from the shorter list.
                            blackList.Add(data.hostData.gameName);
                            hostList.Remove(data);
                            if (currentPos >= hostList.Count && hostList.Count != 0)
                            {
                                currentPos--;
                                currentHost = hostList[currentPos];
                            }
                            else currentHost = hostList.Count != 0 ? hostList[currentPos] : null;
                            hasChanged = true;
                        }
                        else
                        {
                            // Slow but fewer than three tries: ping the first address again and
                            // count the try.
                            data.ping = new Ping(data.hostData.ip[0]);
                            data.newPingRunning = true;
                            data.pingBirth = Time.time;
                            data.pingsDone++;
                        }
                    }
                }
            }
            else   // new ping
            {
                // Fresh ping on the host's first address; pingsDone restarts at 1, so only three
                // consecutive slow replies, each within its time window, blacklist a host.
                data.ping = new Ping(data.hostData.ip[0]);
                data.newPingRunning = true;
                data.pingBirth = Time.time;
                data.pingsDone = 1;
            }
        }
        // Redraws the window only when a host was removed.
        if (hasChanged)
            FocusOnCurrentSelection(true);
    }

    /// <summary>
    /// Forgets all blacklisted games and moves nextRefreshTime into the past so the RefreshList
    /// call below runs now, if the master server is ready.
    /// </summary>
    public void ClearBlackList()
    {
        blackList.Clear();
        nextRefreshTime = Time.time - 1f;
        RefreshList();
    }

    #region Buttons behaviours
    public void OnFailedToConnect(NetworkConnectionError error)
    {
    }

    /// <summary>
    /// In IP mode joins the typed address cleaned by UpdateIPFromField; otherwise joins the
    /// selected host, or does nothing when none is selected.
    /// </summary>
    protected void JoinSelectedGame()
    {
        if (showingIP)
            Connection.GetConnection().ConnectToIP(ipAddress);
        else
        {
            if (currentHost != null)
                Connection.GetConnection().ConnectToHost(currentHost.hostData);
        }
    }

    #region Text fields
    /// <summary>
    /// Null until the IP field is first used in UpdateIPFromField, which then loads the saved
    /// address.
    /// </summary>
    private string ipAddress;

    public void UpdateIPFromField()
    {
        if (showingIP && menu.currentPosition == 2)
        {
            if (ipAddress == null)
            {
                ipAddress = PlayerPrefs.GetString("SERVER_IP");
                ipTextField.Text = ipAddress;
            }

            if (ipAddress != ipTextField.Text)
            {
                string newText = string.Empty;
                char c;
                for (int i = 0; i < ipTextField.Text.Length; ++i)
                {
                    c = ipTextField.Text[i];
                    if ((c >= '0' && c <= '9') || c == '.')
                    {
                        newText = newText + c;
                        if (newText.Length >= 15) break;
                    }
                }
                ipTextField.Text = newText;
                ipAddress = newText;

                PlayerPrefs.SetString("SERVER_IP", ipAddress);
            }

            int size = 0;
            int value = 0;
            bool digitFound = false;
            bool ipIsValid = true;

            //  Check if ip is valid
            for (int i = 0; i < ipAddress.Length && ipIsValid; ++i)
            {
                if (char.IsDigit(ipAddress[i]))
                {
                    value = value * 10 + (ipAddress[i] - '0');
                    if (value > 255) ipIsValid = false;
                    if (!digitFound) size++;
                    digitFound = true;
                }
                else if (ipAddress[i] == '.')
                {
                    if (!digitFound) ipIsValid = false;
                    digitFound = false;
                    value = 0;
                }
                else
                    ipIsValid = false;
            }
            if (size != 4 || !digitFound) ipIsValid = false;

            if (ipIsValid)
            {
                joinButton.SetStyle(StartMenu.ButtonStyle.Inactive);
                joinButton.Enable(true);
            }
            else
            {
                joinButton.SetStyle(StartMenu.ButtonStyle.Disabled);
                joinButton.Enable(false);
            }
        }
    }

    /// <summary>
    /// While the filter is open, strips the field to letters, digits, space and - ( ) ! ? @ ., caps
    /// it at 8 characters and saves it. On iPhone the title bar is hidden whenever the filter is
    /// open.
    /// </summary>
    public void UpdateNameFilterFromField()
    {

        if (showingNameFilter && menu.currentPosition == 2)
        {
            if (nameFilter != nameFilterTextField.Text)
            {
                string newText = string.Empty;
                char c;
                for (int i = 0; i < nameFilterTextField.Text.Length; ++i)
                {
                    c = nameFilterTextField.Text[i];
                    if (   (c >= 'a' && c <= 'z')
                        || (c >= 'A' && c <= 'Z')
                        || (c >= '0' && c <= '9')
                        || c == '-' || c == ' ' || c == '('
                        || c == ')' || c == '!' || c == '?'
                        || c == '@' || c == '.' )
                    {
                        newText = newText + c;
                        if (newText.Length >= 8) break;
                    }
                }
                nameFilterTextField.Text = newText;
                nameFilter = newText;
                PlayerPrefs.SetString("NAME_FILTER", nameFilter);
            }
        }

        //    title bar
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (showingNameFilter)
            {
                titleBar.SetActiveRecursively(false);
            }
            else
            {
                titleBar.SetActiveRecursively(true);
            }
        }
    }

    /// <summary>
    /// On the editor and web player platforms listed here, keyboard focus is put on whichever field
    /// is open, every frame while menu.currentPosition is 2.
    /// </summary>
    protected void FocusOnTextField()
    {
        if (Application.platform == RuntimePlatform.WindowsWebPlayer
            || Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.OSXEditor
            || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            if (menu.currentPosition == 2)
            {
                if (showingIP)
                    menu.uiManager.FocusObject = ipTextField;
                else if (showingNameFilter)
                    menu.uiManager.FocusObject = nameFilterTextField;
            }
        }
    }

    #endregion
    #endregion

    /// <summary>
    /// Passes destruction on to each row's background button.
    /// </summary>
    public void OnDestroy()
    {
        foreach (HostEntry hostEntry in entryList)
        {
            hostEntry.background.OnDestroy();
        }
    }
}
