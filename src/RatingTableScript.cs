/*
 * Drives a scrollable rating table: every navigation click and the table-type switch sends one
 * request through clientWork and disables the navigation buttons. The click also moves state_ out
 * of the wait state, and Update then polls clientWork each frame until it reports ready. When it
 * does, Update merges clientWork.user.ratingTableList into items_, clearing the table first for
 * the jump-to-user and jump-to-top requests, and returns to the wait state. items_ keeps one
 * RatingTableItem per visible row, sorted by ascending place, and each row object is named by its
 * index so that a click can be mapped back to its record. AddRatingRecordsToTable also lays out
 * the navigation buttons above and below the rows, resizes the scroll content and shifts it when
 * rows were inserted above the old top row. Clicks are ignored unless the state is wait and the
 * client is ready, so at most one request is outstanding.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RatingTableScript : MonoBehaviour
{
    /// <summary>
    /// Pairs a row's GameObject with the record it displays; the same GameObject may be handed to a
    /// new item when another record takes over its place.
    /// </summary>
    public class RatingTableItem
    {
        public GameObject ratingGO = null;
        public Packet.RatingTableRecord record = null;

        public RatingTableItem ()
        {
        }

        /// <summary>
        /// Fills the row's child objects by their names (place1, name1, value, fails1, maxTower1,
        /// ImageCup) from record, which must be set whenever ratingGO is. Children with other names
        /// are left alone, and the row is activated only after filling.
        /// </summary>
        public void Update (Packet.eTypeOrder typeOrder)
        {
            if (ratingGO == null)
                return;
            for (int i = 0; i < ratingGO.transform.childCount; i++)
            {
                GameObject textGO = ratingGO.transform.GetChild (i).gameObject;
                if (textGO.name == "place1")
                {
                    // The place shown follows the table type: placeMaxTower by default, placeCups
                    // for the cups table.
                    uint value = record.header.placeMaxTower;
                    if (typeOrder == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                        value = record.header.placeCups;
                    textGO.GetComponent<Text> ().text = value.ToString ();
                    // For places 1 to 3 the number is replaced by a copy of a crown image looked
                    // up by name in the scene, for example place 2 uses RatingImageSilverCrown. If
                    // that scene object is not found, the number stays visible.
                    if (value >= 1 && value <= 3)
                    {
                        GameObject imageGO = null;
                        if (value == 1)
                            imageGO = GameObject.Find ("RatingImageGoldCrown");
                        else if (value == 2)
                            imageGO = GameObject.Find ("RatingImageSilverCrown");
                        else if (value == 3)
                            imageGO = GameObject.Find ("RatingImageBronzeCrown");
                        if (imageGO != null)
                        {
                            textGO.GetComponent<Text> ().text = string.Empty;
                            GameObject newImageGO = GameObject.Instantiate (imageGO);
                            newImageGO.GetComponent<Transform> ().SetParent (ratingGO.transform, false);
                            // The crown clone is parented under the row and placed at the text's
                            // local position, so it takes the number's spot.
                            newImageGO.GetComponent<RectTransform> ().localPosition = textGO.GetComponent<RectTransform> ().localPosition;
                            newImageGO.GetComponent<Image> ().enabled = true;
                        }
                    }
                }
                else if (textGO.name == "name1")
                {
                    textGO.GetComponent<Text> ().text = record.name;
                }
                else if (textGO.name == "value")
                {
                    // Any type order other than the two handled here leaves the value text
                    // unchanged.
                    if (typeOrder == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                        textGO.GetComponent<Text> ().text = record.header.cups.ToString ();
                    else if (typeOrder == Packet.eTypeOrder.MAX_TOWER_RATING_TABLE_TYPE)
                        textGO.GetComponent<Text> ().text = record.header.maxTower.ToString ();
                }
                else if (textGO.name == "fails1")
                {
                    textGO.GetComponent<Text> ().text = record.header.fails.ToString ();
                }
                else if (textGO.name == "maxTower1")
                {
                    textGO.GetComponent<Text> ().text = record.header.maxTower.ToString ();
                }
                else if (textGO.name == "ImageCup")
                {
                    // The cup icon is shown only in the cups table.
                    textGO.SetActive (typeOrder == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE);
                }
            }
            ratingGO.SetActive (true);
        }
    }

    /// <summary>
    /// Wait is the idle state in which clicks are accepted. Each other state marks which request is
    /// in flight, and Update only distinguishes the two that append rows from the two that rebuild
    /// the table.
    /// </summary>
    private enum eRatingTableState
    {
        RATING_TABLE_WAIT_USER_STATE = 0,
        RATING_TABLE_DOWN_BUTTON_LOAD_STATE,
        RATING_TABLE_TOP_BUTTON_LOAD_STATE,
        RATING_TABLE_TO_USER_RATING_LOAD_STATE,
        RATING_TABLE_TO_TOP_LOAD_STATE
    }

    /// <summary>
    /// Page size: used as the record count of every request and as the cap on how many records one
    /// response adds.
    /// </summary>
    public const int cMaxRecordsInTable = 9;

    public GameObject goldCrown;
    public GameObject silverCrown;
    public GameObject bronzeCrown;

    /// <summary>
    /// RatingTableItem list sorted by ascending place in the current order; an item's index equals
    /// the name of its row GameObject after each layout.
    /// </summary>
    private ArrayList items_ = new ArrayList();
    /// <summary>
    /// Starts at 0, the wait state.
    /// </summary>
    private RatingTableScript.eRatingTableState state_;
    /// <summary>
    /// Total number of places from the last response, used by ToUserRatingButtonClick to keep its
    /// requested window inside the table.
    /// </summary>
    private UInt32 allPlacesNum_;
    private ClientWork clientWork;
    /// <summary>
    /// Selects which place and value fields every method reads; SetCurrentTableType compares it
    /// with an int and casts the int back into it.
    /// </summary>
    public Packet.eTypeOrder typeOrder_ = Packet.eTypeOrder.MAX_TOWER_RATING_TABLE_TYPE;
    public GameObject RatingButtonPrefab;
    public GameObject ShowMoreButtonPrefab;
    private GameObject RatingTableScrolView = null;
    /// <summary>
    /// Row background for other players: transparent until pressed.
    /// </summary>
    private ColorBlock invisibleColor;
    /// <summary>
    /// Row background for the current user's row and for the jump-to-user button.
    /// </summary>
    private ColorBlock userColor;
    private RectTransform content;

    void Start ()
    {
        // Both lookups below must succeed before any other method runs, since every method uses
        // clientWork or content without null checks.
        clientWork = GameObject.Find ("scripts").GetComponent<ClientWork> ();
        RatingTableScrolView = utils.FindChildByName (gameObject, "RatingTableScrolView");
        content = RatingTableScrolView.GetComponent<ScrollRect> ().content;
        invisibleColor = ColorBlock.defaultColorBlock;
        invisibleColor.normalColor = new Color (1, 1, 1, 0);
        invisibleColor.highlightedColor = new Color (1, 1, 1, 0);
        invisibleColor.pressedColor = new Color (235f/255f, 157f/255f, 102f/255f, 1);
        userColor = ColorBlock.defaultColorBlock;
        userColor.normalColor = new Color (8f/255f, 90f/255f, 120f/255f, 1);
        userColor.highlightedColor = new Color (8f/255f, 90f/255f, 120f/255f, 1);
        userColor.pressedColor = new Color (235f/255f, 157f/255f, 102f/255f, 1);
        GameObject.Find ("UpPanelHeight").GetComponent<Text> ().text = localizationScript.LocalizeString ("Height");
        GameObject eventSys = GameObject.Find ("eventSystem");
        // Raises the drag threshold on tall screens so that a small finger movement still counts
        // as a click. For example, a height of 1280 gives k1 = 480 / 100 = 4 and a threshold of
        // 12. Heights of 3000 and above hit the cap of 30, and heights up to 800 keep the
        // EventSystem's own value.
        if ((eventSys != null) && (Screen.height > 800))
        {
            int k1 = (Screen.height - 800) / 100;
            int dragThreshold = 8 + k1;
            if (dragThreshold > 30)
                dragThreshold = 30;
            eventSys.GetComponent<EventSystem> ().pixelDragThreshold = dragThreshold;                                   // Настройка чувствительности EventSystem для более точного определения клика по кнопке
        }
    }

    /// <summary>
    /// Polls the client once per frame while a request is outstanding. There is no timeout, so the
    /// state stays until IsReadyToWorkWithServer returns true.
    /// </summary>
    void Update ()
    {
        switch (state_)
        {
        case eRatingTableState.RATING_TABLE_WAIT_USER_STATE:
            break;
        // Paging responses are merged into the rows already shown. AddRecordToItems takes care of
        // records that are already present.
        case eRatingTableState.RATING_TABLE_DOWN_BUTTON_LOAD_STATE:
        case eRatingTableState.RATING_TABLE_TOP_BUTTON_LOAD_STATE:
            if (clientWork.IsReadyToWorkWithServer ())
            {
                AddRatingRecordsToTable (clientWork.user.ratingTableList, clientWork.user.allPlacesNum);
                // Buttons are re-enabled before state_ returns to wait, and click handlers check
                // state_ anyway, so no second request can start in between.
                EnableTableButtons (true);
                state_ = eRatingTableState.RATING_TABLE_WAIT_USER_STATE;
            }
            break;
        // Jump responses replace the whole table, so the old rows and buttons are destroyed before
        // the new records are added.
        case eRatingTableState.RATING_TABLE_TO_USER_RATING_LOAD_STATE:
        case eRatingTableState.RATING_TABLE_TO_TOP_LOAD_STATE:
            if (clientWork.IsReadyToWorkWithServer ())
            {
                ClearTable ();
                AddRatingRecordsToTable (clientWork.user.ratingTableList, clientWork.user.allPlacesNum);
                EnableTableButtons (true);
                state_ = eRatingTableState.RATING_TABLE_WAIT_USER_STATE;
            }
            break;
        }
    }

    /// <summary>
    /// Empties items_ and destroys every child of content, including the navigation buttons, then
    /// resets the content height to 0 and the scroll position to the origin.
    /// </summary>
    public void ClearTable ()
    {
        if (items_.Count > 0)
            items_.Clear ();
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            // Destroy only takes effect at the end of the frame, so the child is deactivated
            // first. The layout code treats an inactive button as absent and creates a fresh one
            // when a rebuild follows in the same frame.
            content.GetChild (i).gameObject.SetActive (false);
            GameObject.Destroy (content.GetChild (i).gameObject);
        }
        Vector2 newSizeDelta = content.sizeDelta;
        newSizeDelta.y = 0;
        content.sizeDelta = newSizeDelta;
        content.localPosition = new Vector3 (0, 0, 0);
    }

    // Возвращается флаг того, стал ли record по-другому выглядеть (записи при этом удаляются или пересоздаются).
    private bool AddRecordToItems (Packet.RatingTableRecord record)
    {
        // Scans items_ from the last row upward, matching the record by user and by place. A row
        // with the same user and place is refreshed in place and the method returns false. A row
        // with the same user at another place is destroyed and the scan goes on. The first other
        // row at the same place hands its GameObject to the record. The first other row with a
        // smaller place gets a new row inserted after it. If neither is found, the new row is
        // inserted at index 0.
        int insertPos = -1;
        UInt32 recordPlace;
        recordPlace = record.header.placeMaxTower;
        if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
            recordPlace = record.header.placeCups;
        // Scanning downward keeps the indices still to be visited valid when RemoveAt removes an
        // older row of the same user. The loop keeps running after insertPos is set, so such a row
        // above the insertion point is removed too.
        for (int i = items_.Count - 1; i >= 0; i--)
        {
            RatingTableItem curItem = (RatingTableItem)items_[i];
            UInt32 curItemPlace = curItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curItemPlace = curItem.record.header.placeCups;
            if (curItem.record.header.userID == record.header.userID)
            {
                if (curItemPlace == recordPlace)
                {
                    // An unchanged row keeps its GameObject and position; only its texts are
                    // refreshed from the new record.
                    curItem.record = record;
                    curItem.Update (typeOrder_);
                    return false;
                }
                // The old row is hidden at once, as in ClearTable, and destroyed with its item.
                curItem.ratingGO.SetActive (false);
                GameObject.Destroy (curItem.ratingGO);
                items_.RemoveAt (i);
            }
            else if (insertPos < 0)
            {
                // Example: with rows at places 5, 6 and 7, a different user at place 6 takes over
                // index 1 and its GameObject. The old item is dropped, and that GameObject keeps
                // the click listener it already had.
                if (curItemPlace == recordPlace)
                {
                    RatingTableItem newItem = new RatingTableItem ();
                    newItem.ratingGO = curItem.ratingGO;
                    newItem.record = record;
                    newItem.Update (typeOrder_);
                    items_.RemoveAt (i);
                    items_.Insert (i, newItem);
                    insertPos = i;
                }
                else if (curItemPlace < recordPlace)
                {
                    RatingTableItem newItem = new RatingTableItem ();
                    newItem.ratingGO = GameObject.Instantiate (RatingButtonPrefab);
                    RectTransform newRect = newItem.ratingGO.GetComponent<RectTransform> ();
                    newRect.SetParent (content, false);
                    Vector3 newScale = newRect.localScale;
                    newScale.Set (1, 1, 1);
                    newItem.record = record;
                    newItem.Update (typeOrder_);
                    // The listener passes the button itself, and HandleRatingButton reads the
                    // button's current name. The click therefore follows the row's index after
                    // each relayout rather than the index at creation time.
                    newItem.ratingGO.GetComponent<Button> ().onClick.AddListener (() => HandleRatingButton (newItem.ratingGO.GetComponent<Button> ()));
                    items_.Insert (i + 1, newItem);
                    insertPos = i + 1;
                }
            }
        }
        // Reached when the table is empty or every existing row has a larger place, for example a
        // record at place 4 against rows at places 5 to 7. The new row then becomes the top row.
        if (insertPos < 0)
        {
            RatingTableItem newItem = new RatingTableItem ();
            newItem.ratingGO = GameObject.Instantiate (RatingButtonPrefab);
            RectTransform newRect = newItem.ratingGO.GetComponent<RectTransform> ();
            newRect.SetParent (content, false);
            newItem.record = record;
            newItem.Update (typeOrder_);
            newItem.ratingGO.GetComponent<Button> ().onClick.AddListener (() => HandleRatingButton (newItem.ratingGO.GetComponent<Button> ()));
            items_.Insert (0, newItem);
        }
        return true;
    }

    /// <summary>
    /// Merges a response into the table and relays out everything. The steps are: note the old top
    /// place, merge records, possibly append the user's own record, place the top buttons, stack
    /// the rows downward, add the bottom buttons for social players, set the content height and
    /// shift the scroll. An empty or null list leaves the table, allPlacesNum_ and the layout
    /// unchanged.
    /// </summary>
    public void AddRatingRecordsToTable (ArrayList ratingList, UInt32 allPlacesNum)
    {
        if ((ratingList == null) || (ratingList.Count < 1))
            return;
        allPlacesNum_ = allPlacesNum;

        float stepY = 0;
        // Place of the top row before merging. It is 0 when the table is empty, so no row then
        // counts as inserted above.
        UInt32 curUpperPlace = 0;
        bool userFound = false;
        if (items_.Count > 0)
        {
            RatingTableItem curTopItem = (RatingTableItem)items_[0];
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curUpperPlace = curTopItem.record.header.placeCups;
            else
                curUpperPlace = curTopItem.record.header.placeMaxTower;
        }
        UInt32 lastPlaceCups = 0;
        UInt32 lastPlaceMaxTower = 0;
        for (int pos = 0; pos < ratingList.Count; pos++)
        {
            // Records are read from clientWork.user.ratingTableList, which is the list Update
            // passes in as ratingList, so the count bound matches.
            Packet.RatingTableRecord record = (Packet.RatingTableRecord)clientWork.user.ratingTableList[pos];
            // A social player gets at most 9 records, unless their own record was merged among
            // them, in which case the rest of the list is taken too. A player without a social
            // network gets at most 11 records, positions 0 to 10.
            if (clientWork.user.socialNetType != Packet.eSocialNet.NO_SOCIAL_NET)
            {
                if ((pos >= cMaxRecordsInTable) && (!userFound))
                    break;
            }
            else
            {
                if (pos >= (cMaxRecordsInTable + 2))
                    break;
            }
            // Only records that changed the table set userFound and move the last places forward.
            // A record whose row was merely refreshed counts for neither.
            if (AddRecordToItems (record))
            {
                if (record.header.userID == clientWork.user.userID)
                    userFound = true;
                lastPlaceCups = record.header.placeCups;
                lastPlaceMaxTower = record.header.placeMaxTower;
            }
        }
        // When the user's own place directly follows the last merged place, their row is appended
        // from the local profile. For example, last merged placeCups 9 and user PlaceCups 10 adds
        // it. If no record changed the table, the last place stays 0, so only a user at place 1
        // would qualify.
        bool addUserPlayer = false;
        if (clientWork.user.socialNetType != Packet.eSocialNet.NO_SOCIAL_NET)
        {
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
            {
                if ((lastPlaceCups + 1) == clientWork.user.PlaceCups)
                    addUserPlayer = true;
            }
            else
            {
                if ((lastPlaceMaxTower + 1) == clientWork.user.PlaceMaxTower)
                    addUserPlayer = true;
            }
        }
        if (addUserPlayer)
        {
            // Built from clientWork.user. showSocialURLToOther keeps its default value unless the
            // user's flag is set, and the name shown is the social network name.
            Packet.RatingTableRecord record = new Packet.RatingTableRecord ();
            record.header = new Packet.RatingTableRecordHeader ();
            record.header.userID = clientWork.user.userID;
            record.header.wins = clientWork.user.Wins;
            record.header.fails = clientWork.user.Fails;
            record.header.cups = clientWork.user.Cups;
            record.header.maxTower = clientWork.user.maxTower;
            record.header.coinsNum = clientWork.user.CoinsNum;
            record.header.placeCups = clientWork.user.PlaceCups;
            record.header.placeMaxTower = clientWork.user.PlaceMaxTower;
            if (clientWork.user.showSocialURLToOther)
                record.header.showSocialURLToOther = 1;
            record.header.socialNetType = clientWork.user.socialNetType;
            record.name = clientWork.user.socialNetName;
            record.url = clientWork.user.socialNetURL;
            if (AddRecordToItems (record) && (record.header.userID == clientWork.user.userID))
                userFound = true;
        }

        // Y of the first slot: minus half a row height, rounded. A 60-unit row gives -(int)30.5 =
        // -30, and each following slot is one row height lower.
        float lastPosition = -(int)((RatingButtonPrefab.GetComponent<RectTransform> ().rect.height / 2) + 0.5f);
        // Each flag stays true unless the branch below keeps its button; deleteDownButton is the
        // flag for showMoreUpButton.
        bool deleteDownButton = true;
        bool deleteUpButton = true;

        GameObject upButton = utils.FindChildByName (content.gameObject, "ToRatingTopButton");
        GameObject showMoreUpButton = utils.FindChildByName (content.gameObject, "ShowMoreTopButton");
        if (items_.Count > 0)
        {
            RatingTableItem curTopItem = (RatingTableItem)items_[0];
            UInt32 curTopPlace = curTopItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curTopPlace = curTopItem.record.header.placeCups;
            // While the top row is not place 1, two buttons stack above the rows: one jumps to the
            // top and one loads the previous page.
            if (curTopPlace > 1)
            {
                // A button found from the last layout is reused only while it is active. An
                // inactive one is already being destroyed by ClearTable.
                if ((upButton == null) || (!upButton.GetActive ()))
                {
                    upButton = GameObject.Instantiate (ShowMoreButtonPrefab);
                    upButton.name = "ToRatingTopButton";
                    upButton.GetComponent<Button> ().onClick.AddListener (() => ToRatingTopButtonClick ());
                }
                RectTransform newRect = upButton.GetComponent<RectTransform> ();
                newRect.SetParent (content, false);
                newRect.localPosition = new Vector3 (content.rect.width / 2, lastPosition, 0);
                newRect.localScale = new Vector3 (1, 1, 1);
                upButton.GetComponent<Button> ().interactable = true;
                GameObject upView = utils.FindChildByName (upButton, "message");
                if (upView != null)
                    upView.GetComponent<Text> ().text = "Наверх";
                deleteUpButton = false;
                lastPosition -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
                if ((showMoreUpButton == null) || (!showMoreUpButton.GetActive ()))
                {
                    showMoreUpButton = GameObject.Instantiate (ShowMoreButtonPrefab);
                    showMoreUpButton.name = "ShowMoreTopButton";
                    showMoreUpButton.GetComponent<Button> ().onClick.AddListener (() => ShowMoreTopButtonClick ());
                }
                newRect = showMoreUpButton.GetComponent<RectTransform> ();
                newRect.SetParent (content, false);
                newRect.localPosition = new Vector3 (content.rect.width / 2, lastPosition, 0);
                newRect.localScale = new Vector3 (1, 1, 1);
                showMoreUpButton.GetComponent<Button> ().interactable = true;
                deleteDownButton = false;
                lastPosition -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
            }
        }
        // When the table reaches place 1, the top buttons disappear. Each removal takes one row
        // height off stepY, because that space above the rows is gone.
        if ((deleteUpButton) && (upButton != null) && (upButton.GetActive ()))
        {
            upButton.SetActive (false);
            GameObject.Destroy (upButton);
            upButton = null;
            stepY -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
        }
        if ((deleteDownButton) && (showMoreUpButton != null) && (showMoreUpButton.GetActive ()))
        {
            showMoreUpButton.SetActive (false);
            GameObject.Destroy (showMoreUpButton);
            showMoreUpButton = null;
            stepY -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
        }

        // userFound is recomputed from the final rows, since rows may have been removed while
        // merging.
        userFound = false;
        for (int pos = 0; pos < items_.Count; pos++)
        {
            RatingTableItem curItem = (RatingTableItem)items_[pos];
            GameObject curGO = curItem.ratingGO;
            // The index name is what HandleRatingButton parses on click.
            curGO.name = pos.ToString ();
            Button curButton = curGO.GetComponent<Button> ();
            if (curItem.record.header.userID == clientWork.user.userID)
            {
                curButton.colors = userColor;
                userFound = true;
            }
            else
                curButton.colors = invisibleColor;
            curGO.GetComponent<RectTransform> ().localPosition = new Vector3 (content.rect.width / 2, lastPosition, 0);
            UInt32 value = curItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                value = curItem.record.header.placeCups;
            // stepY gains one row height for every row now above the old top row. For example,
            // with an old top at place 10 and places 1 to 9 loaded above it: 9 rows add 9h, and
            // the two top buttons removed take off 2h, leaving a 7h shift.
            if (value < curUpperPlace)
                stepY += RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
            lastPosition -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
        }
        //Для ничего не делать для необычного игрока (когда нет соц. сети)
        if (clientWork.user.socialNetType == Packet.eSocialNet.NO_SOCIAL_NET)
            return;
        // Reached only for social players, because the early return above also skips the down
        // button, the jump-to-user button, the content resize and the scroll shift.
        bool deleteShowMoreDownButton = true;
        GameObject showMoreDownButton = utils.FindChildByName (content.gameObject, "ShowMoreDownButton");
        if (items_.Count > 0)
        {
            RatingTableItem curLastItem = (RatingTableItem)items_[items_.Count - 1];
            UInt32 curLastPlace = curLastItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curLastPlace = curLastItem.record.header.placeCups;
            // Example: a last row at place 18 with 500 places in total adds the show-more-down
            // button below the rows.
            if (curLastPlace < allPlacesNum)
            {
                if ((showMoreDownButton == null) || (!showMoreDownButton.GetActive ()))
                {
                    showMoreDownButton = GameObject.Instantiate (ShowMoreButtonPrefab);
                    showMoreDownButton.name = "ShowMoreDownButton";
                    showMoreDownButton.GetComponent<Button> ().onClick.AddListener (() => ShowMoreDownButtonClick ());
                }
                RectTransform newRect = showMoreDownButton.GetComponent<RectTransform> ();
                newRect.SetParent (content, false);
                newRect.localPosition = new Vector3 (content.rect.width / 2, lastPosition, 0);
                newRect.localScale = new Vector3 (1, 1, 1);
                showMoreDownButton.GetComponent<Button> ().interactable = true;
                deleteShowMoreDownButton = false;
                lastPosition -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
            }
        }
        if ((deleteShowMoreDownButton) && (showMoreDownButton != null) && (showMoreDownButton.GetActive ()))
        {
            showMoreDownButton.SetActive (false);
            GameObject.Destroy (showMoreDownButton);
            showMoreDownButton = null;
        }

        GameObject userRatingButton = utils.FindChildByName (content.gameObject, "ToUserRatingButton");
        // When the user's own row is not in the table, a row-styled button is placed below
        // everything, showing their place, name and value; a click requests the page around them.
        if (!userFound)
        {
            if ((userRatingButton == null) || (!userRatingButton.GetActive ()))
            {
                userRatingButton = GameObject.Instantiate (RatingButtonPrefab);
                userRatingButton.name = "ToUserRatingButton";
                userRatingButton.GetComponent<Button> ().onClick.AddListener (() => ToUserRatingButtonClick ());
            }
            Button curButton = userRatingButton.GetComponent<Button> ();
            curButton.colors = userColor;
            for (int i = 0; i < userRatingButton.transform.childCount; i++)
            {
                GameObject curGO = userRatingButton.transform.GetChild (i).gameObject;
                if (curGO.name == "place1")
                {
                    if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                        curGO.GetComponent<Text> ().text = clientWork.user.PlaceCups.ToString ();
                    else
                        curGO.GetComponent<Text> ().text = clientWork.user.PlaceMaxTower.ToString ();
                }
                else if (curGO.name == "name1")
                {
                    // This button shows clientWork.user.name, whereas the appended own record uses
                    // socialNetName.
                    curGO.GetComponent<Text> ().text = clientWork.user.name;
                }
                else if (curGO.name == "value")
                {
                    if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                        curGO.GetComponent<Text> ().text = clientWork.user.Cups.ToString ();
                    else
                        curGO.GetComponent<Text> ().text = clientWork.user.maxTower.ToString ();
                }
            }
            RectTransform newRect = userRatingButton.GetComponent<RectTransform> ();
            newRect.SetParent (content, false);
            newRect.localPosition = new Vector3 (content.rect.width / 2, lastPosition, 0);
            newRect.localScale = new Vector3 (1, 1, 1);
            lastPosition -= RatingButtonPrefab.GetComponent<RectTransform> ().rect.height;
        }
        else if (userRatingButton != null)
        {
            // Once the user's row is visible, any leftover jump-to-user button is removed.
            userRatingButton.SetActive (false);
            GameObject.Destroy (userRatingButton);
        }

        Vector2 newSizeDelta = content.sizeDelta;
        // Height covers every slot laid out plus half a row. For example, 9 rows, 2 top buttons
        // and 1 bottom button at 60 units give lastPosition = -30 - 12 * 60 = -750, so the height
        // is 750.
        newSizeDelta.y = Math.Abs (lastPosition);
        content.sizeDelta = newSizeDelta;
        // Moving content up by stepY keeps the rows the user was looking at in the same screen
        // position after rows were inserted above them; x is reset to 0.
        if (stepY > 0)
        {
            float newY = content.localPosition.y + stepY;
            content.localPosition = new Vector3 (content.position.x * 0, newY, content.position.z);
        }
    }

    /// <summary>
    /// Maps a clicked row back to its item through the button's name, which every layout sets to
    /// the row's index. A name that is empty, not numeric or out of range does nothing.
    /// </summary>
    void HandleRatingButton (Button b)
    {
        if (b.name.Length < 1)
            return;
        int recordNum = 0;
        if (!int.TryParse (b.name, out recordNum))
            return;
        if ((recordNum < 0) || (recordNum >= items_.Count))
            return;
        RatingTableItem recordItem = (RatingTableItem)items_[recordNum];

        //Пользователь нажал на строку на таблице рейтигов и соответствующий recordItem данных пользователя
        //хочет посмотреть в профиле пользователя. Если пользователь посмотрит свой профиль на таблице,
        //то загрузка фото не производится (так как пользователь может просматривать свой профиль сразу
        //и фото заново загружать не нужно)
        GameObject userProfileCanvas = GameObject.Find ("canvasUserProfile");
        if (userProfileCanvas != null)
        {
            // The canvas is shown by enabling its Canvas component and is later hidden the same
            // way. The GameObject stays active, so GameObject.Find keeps finding it.
            userProfileCanvas.GetComponent<Canvas> ().enabled = true;
            // Only for the user's own row is the cached social picture passed in; other rows pass
            // null and rely on the picture load below.
            userProfileCanvas.GetComponent<userProfileScript> ().UpdateUserProfilePanel (recordItem.record.header.socialNetType, recordItem.record.url, recordItem.record.name,
                recordItem.record.header.userID == clientWork.user.userID ? clientWork.user.socialNetPictureTexture : null, recordItem.record.header.userID,
                        recordItem.record.header.wins, recordItem.record.header.fails, recordItem.record.header.cups, recordItem.record.header.placeCups, recordItem.record.header.maxTower,
                        recordItem.record.header.placeMaxTower, recordItem.record.header.coinsNum, recordItem.record.header.showSocialURLToOther == 1, 
                        recordItem.record.header.userID == clientWork.user.userID);
            if ((recordItem.record.header.userID != clientWork.user.userID) || (clientWork.user.socialNetPictureTexture == null))
            {
                if ((recordItem.record.header.socialNetType != Packet.eSocialNet.NO_SOCIAL_NET) && (recordItem.record.url != null))
                    userProfileCanvas.GetComponent<userProfileScript> ().StartLoadPicture (recordItem.record.header.socialNetType, recordItem.record.url);
            }
            GameObject userBackButton = utils.FindChildByName (userProfileCanvas, "userBackButton");
            if (userBackButton != null)
            {
                // Clearing the listeners first keeps repeated profile openings from piling up
                // close handlers on the back button.
                userBackButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
                userBackButton.GetComponent<Button> ().onClick.AddListener (() => CloseUserProfile ());
            }
        }
    }

    /// <summary>
    /// Hides the profile by disabling its Canvas and leaves the GameObject active, so
    /// HandleRatingButton can find it again.
    /// </summary>
    public void CloseUserProfile ()
    {
        GameObject userProfileCanvas = GameObject.Find ("canvasUserProfile");
        if (userProfileCanvas != null)
        {
            userProfileCanvas.GetComponent<Canvas> ().enabled = false;
        }
    }

    /// <summary>
    /// Switches interactability of the four navigation buttons only; row buttons stay clickable.
    /// Inactive buttons, which are being destroyed, are skipped.
    /// </summary>
    private void EnableTableButtons (bool flgEnabled)
    {
        GameObject GO = utils.FindChildByName (content.gameObject, "ShowMoreDownButton");
        if ((GO != null) && (GO.GetActive ()))
            GO.GetComponent<Button> ().interactable = flgEnabled;
        GO = utils.FindChildByName (content.gameObject, "ToUserRatingButton");
        if ((GO != null) && (GO.GetActive ()))
            GO.GetComponent<Button> ().interactable = flgEnabled;
        GO = utils.FindChildByName (content.gameObject, "ToRatingTopButton");
        if ((GO != null) && (GO.GetActive ()))
            GO.GetComponent<Button> ().interactable = flgEnabled;
        GO = utils.FindChildByName (content.gameObject, "ShowMoreTopButton");
        if ((GO != null) && (GO.GetActive ()))
            GO.GetComponent<Button> ().interactable = flgEnabled;
    }

    /// <summary>
    /// Requests the next page starting at the last row's place, for example placeFrom 18 when the
    /// last row is place 18. A returned record already shown for the same user at the same place
    /// only refreshes its row.
    /// </summary>
    public void ShowMoreDownButtonClick ()
    {
        if (state_ != RatingTableScript.eRatingTableState.RATING_TABLE_WAIT_USER_STATE)
            return;
        if (!clientWork.IsReadyToWorkWithServer ())
            return;
        byte recCount = cMaxRecordsInTable;
        UInt32 placeFrom = 0;
        if (items_.Count > 0)
        {
            RatingTableItem curLastItem = (RatingTableItem)items_[items_.Count - 1];
            UInt32 curLastPlaceFrom = curLastItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curLastPlaceFrom = curLastItem.record.header.placeCups;
            placeFrom = curLastPlaceFrom;
        }
        // If the send fails, nothing changes: the state stays wait and the buttons stay enabled.
        if (!clientWork.SendGetRatingTable (typeOrder_, placeFrom, recCount))
            return;
        EnableTableButtons (false);
        state_ = eRatingTableState.RATING_TABLE_DOWN_BUTTON_LOAD_STATE;
    }

    /// <summary>
    /// Requests the page ending at the current top row: placeFrom is the top place minus 9, floored
    /// at 0. A top row at place 25 gives 16, and a top row at place 5 gives 0.
    /// </summary>
    public void ShowMoreTopButtonClick ()
    {
        if (state_ != RatingTableScript.eRatingTableState.RATING_TABLE_WAIT_USER_STATE)
            return;
        if (!clientWork.IsReadyToWorkWithServer ())
            return;
        byte recCount = cMaxRecordsInTable;
        UInt32 placeFrom = 0;
        if (items_.Count > 0)
        {
            RatingTableItem curTopItem = (RatingTableItem)items_[0];
            UInt32 curTopPlace = curTopItem.record.header.placeMaxTower;
            if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
                curTopPlace = curTopItem.record.header.placeCups;
            if (curTopPlace >= cMaxRecordsInTable)
                placeFrom = curTopPlace - cMaxRecordsInTable;
            else
                placeFrom = 0;
        }
        if (!clientWork.SendGetRatingTable (typeOrder_, placeFrom, recCount))
            return;
        EnableTableButtons (false);
        state_ = eRatingTableState.RATING_TABLE_TOP_BUTTON_LOAD_STATE;
    }

    /// <summary>
    /// Requests a window around the user, which Update shows after clearing the table. placeFrom
    /// starts 4 places before the user, or at 0 when the user's place is below 4.
    /// </summary>
    public void ToUserRatingButtonClick ()
    {
        if (state_ != RatingTableScript.eRatingTableState.RATING_TABLE_WAIT_USER_STATE)
            return;
        if (!clientWork.IsReadyToWorkWithServer ())
            return;
        UInt32 userPos = clientWork.user.PlaceMaxTower;
        if (typeOrder_ == Packet.eTypeOrder.CUPS_RATING_TABLE_TYPE)
            userPos = clientWork.user.PlaceCups;
        byte recCount = cMaxRecordsInTable;
        UInt32 placeFrom = 0;
        if (userPos >= 4)
            placeFrom = userPos - 4;
        UInt32 lastPos = placeFrom + recCount;
        // Shifts the window back when it would pass the end of the table. For example, user 998
        // out of 1000: placeFrom 994, lastPos 1003, dt 3, so placeFrom becomes 991. Before any
        // table has loaded, allPlacesNum_ is 0, and placeFrom falls to 0.
        if (allPlacesNum_ < lastPos)
        {
            UInt32 dt = lastPos - allPlacesNum_;
            if (placeFrom > dt)
                placeFrom -= dt;
            else
                placeFrom = 0;
        }
        // One record fewer is requested when placeFrom is above 1 and the window ends before the
        // last place. For example, user 100 out of 1000 gives placeFrom 96 and 8 records; user 998
        // out of 1000 keeps 9, since 991 + 9 is not below 1000.
        if ((placeFrom > 1) && ((placeFrom + recCount) < allPlacesNum_))
            --recCount;
        if (!clientWork.SendGetRatingTable (typeOrder_, placeFrom, recCount))
            return;
        EnableTableButtons (false);
        state_ = eRatingTableState.RATING_TABLE_TO_USER_RATING_LOAD_STATE;
    }

    /// <summary>
    /// Requests the first page from place 0; Update clears the table before adding it.
    /// </summary>
    public void ToRatingTopButtonClick ()
    {
        if (state_ != RatingTableScript.eRatingTableState.RATING_TABLE_WAIT_USER_STATE)
            return;
        if (!clientWork.IsReadyToWorkWithServer ())
            return;
        byte recCount = cMaxRecordsInTable;
        UInt32 placeFrom = 0;
        if (!clientWork.SendGetRatingTable (typeOrder_, placeFrom, recCount))
            return;
        EnableTableButtons (false);
        state_ = eRatingTableState.RATING_TABLE_TO_TOP_LOAD_STATE;
    }

    /// <summary>
    /// Switches between the cups table (0) and the height table (1) by casting the int into
    /// typeOrder_. The same type, any other value, or a busy state or client does nothing.
    /// </summary>
    public void SetCurrentTableType (int typeOrder)
    {
        if (state_ != RatingTableScript.eRatingTableState.RATING_TABLE_WAIT_USER_STATE)
            return;
        if (!clientWork.IsReadyToWorkWithServer ())
            return;
        GameObject cups = GameObject.Find ("CupsBookmark");
        GameObject towers = GameObject.Find ("TowersBookmark");
        if (typeOrder == (int)typeOrder_)
            return;
        if (typeOrder == 0)
        {
            // The chosen bookmark gets the lighter blue and the other gets the darker one, which
            // is userColor's normal color; alpha is kept.
            Color curColor = cups.GetComponent<Image> ().color;
            curColor.r = 20f/255f;
            curColor.g = 118f/255f;
            curColor.b = 149f/255f;
            cups.GetComponent<Image> ().color = curColor;
            curColor = towers.GetComponent<Image> ().color;
            curColor.r = 8f/255f;
            curColor.g = 90f/255f;
            curColor.b = 120f/255f;
            towers.GetComponent<Image> ().color = curColor;
            GameObject.Find ("UpPanelHeight").GetComponent<Text> ().text = localizationScript.LocalizeString ("Cups");
            typeOrder_ = (Packet.eTypeOrder)typeOrder;
        }
        else if (typeOrder == 1)
        {
            Color curColor = cups.GetComponent<Image> ().color;
            curColor.r = 8f/255f;
            curColor.g = 90f/255f;
            curColor.b = 120f/255f;
            cups.GetComponent<Image> ().color = curColor;
            curColor = towers.GetComponent<Image> ().color;
            curColor.r = 20f/255f;
            curColor.g = 118f/255f;
            curColor.b = 149f/255f;
            towers.GetComponent<Image> ().color = curColor;
            GameObject.Find ("UpPanelHeight").GetComponent<Text> ().text = localizationScript.LocalizeString ("Height");
            typeOrder_ = (Packet.eTypeOrder)typeOrder;
        }
        else
            return;
        // Swaps the bookmarks' sibling order and their vertical positions, so the two tabs
        // exchange places in drawing order and on screen.
        int t = cups.GetComponent<RectTransform> ().GetSiblingIndex ();
        cups.GetComponent<RectTransform> ().SetSiblingIndex (towers.GetComponent<RectTransform> ().GetSiblingIndex ());
        towers.GetComponent<RectTransform> ().SetSiblingIndex (t);
        Vector3 curPos = cups.GetComponent<RectTransform> ().localPosition;
        Vector3 curPos2 = towers.GetComponent<RectTransform> ().localPosition;
        float curY = curPos2.y;
        curPos2.y = curPos.y;
        curPos.y = curY;
        cups.GetComponent<RectTransform> ().localPosition = curPos;
        towers.GetComponent<RectTransform> ().localPosition = curPos2;

        // ToRatingTopButtonClick passes its checks here because the state is still wait. If its
        // send fails, the table stays empty with the new type already selected.
        ClearTable ();
        ToRatingTopButtonClick ();
    }
}
