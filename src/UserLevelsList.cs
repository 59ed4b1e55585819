/*
 * Shows four level lists (New, Top, Favourite, Search) in one scroll view through a small pool of
 * reused row objects, sized to the viewport plus one. Data enters through AddElement and a
 * following UpdateList call, which sizes the content to the full list and, with loadedPage,
 * records the server's page count and total. RepositionVisualElements reads the scrollbar, maps
 * pool rows onto the visible slice and asks LevelFileManager for the next page near the bottom.
 * ChangeList saves and restores each list's scroll position. Download and DownloadFinished track
 * download state, mirror it between New and Top and add finished levels to Favourite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UserLevelsList : MonoBehaviour
{

    /// <summary>
    /// Data for one level entry; indexNumber is its 1-based position in the list it was added to,
    /// and isDownloading and isReady are set after construction by AddElement, Download and
    /// DownloadFinished.
    /// </summary>
    [System.Serializable]
    public class ListElement
    {
        public int indexNumber;
        public int id;
        public string levelName;
        public float vote;
        public int voteCount;
        public string link;
        public string fileName;
        public string date;
        public string bestTime;
        public bool isDownloading;
        public bool isReady;

        /// <summary>
        /// Parameter order differs from field order: n is the file name and comes before the best
        /// time t, with the date d last.
        /// </summary>
        public ListElement(int i, int idd, string lN, float r, int v, string l, string n, string t, string d)
        {
            indexNumber = i;
            id = idd;
            levelName = lN;
            vote = r;
            voteCount = v;
            link = l;
            fileName = n;
            bestTime = t;
            date = d;
        }
    }

    /// <summary>
    /// Cached references to the UI parts of one pooled row, so a row can be refilled without
    /// searching its children again.
    /// </summary>
    [System.Serializable]
    public class VisualListElement
    {
        public RectTransform rectTransform;
        public Text indexNumber;
        public Text levelName;
        public Text vote;
        public RectTransform starsFill;
        public Text voteCount;
        public Text bestScoreText;
        public Text bestScore;
        public Text dateText;
        public GameObject downloading;
        public GameObject downloadButton;
        public GameObject playButton;

        public VisualListElement(RectTransform t, Text i, Text lN, Text r, RectTransform s, Text v, Text bst, Text bs, Text d, GameObject dwn, GameObject downB, GameObject playB)
        {
            rectTransform = t;
            indexNumber = i;
            levelName = lN;
            vote = r;
            starsFill = s;
            voteCount = v;
            bestScoreText = bst;
            bestScore = bs;
            dateText = d;
            downloading = dwn;
            downloadButton = downB;
            playButton = playB;
        }
    }

    /// <summary>
    /// Each counter names the page to request next for its list; NextPage advances the current
    /// list's counter, and ChangeList resets New, Top or Search to 1 when starting over.
    /// </summary>
    private int newListPage = 1;//first Page
    private int topListPage = 1;
    private int searchListPage = 1;
    /// <summary>
    /// Page counts, each from its own list's last response.
    /// </summary>
    private int newListPages;
    private int topListPages;
    private int searchListPages;

    /// <summary>
    /// Pool of reused rows built in Start; each row shows whichever entry RepositionVisualElements
    /// or UpdateList assigns to it.
    /// </summary>
    public List<VisualListElement> visualListElements = new List<VisualListElement>();
    public List<ListElement> listNew = new List<ListElement>();
    public List<ListElement> listTop = new List<ListElement>();
    /// <summary>
    /// Favourite holds downloaded levels; DownloadFinished inserts into it and AddElement checks it
    /// by link to mark New, Top and Search entries as ready.
    /// </summary>
    public List<ListElement> listFavourite = new List<ListElement>();
    public List<ListElement> listSearch = new List<ListElement>();
    RectTransform viewport;
    RectTransform content;
    public RectTransform elementPrefab;

    /// <summary>
    /// The loading element sits below the last row; it shows a spinner image while a list is
    /// loading and the count texts once a total is known.
    /// </summary>
    public RectTransform loadingElementPrefab;
    RectTransform loadingElement;
    Text loadingElementText;
    Text loadingElementTextCount;
    Image loadingElementImage;

    Scrollbar scrollbar;

    /// <summary>
    /// Set in Start: visibleElementsCount is the number of pooled rows and visibleElementsRemain
    /// the unused fraction of the last partly visible row, which RepositionVisualElements uses to
    /// align rows to the bottom.
    /// </summary>
    int visibleElementsCount;
    float visibleElementsRemain;

    float listTopScrollTransform;
    float elementPrefabH;

    /// <summary>
    /// These start false and become true when UpdateList reports a loaded page;
    /// RepositionVisualElements clears one before requesting, so a list asks for no further page
    /// until the previous one is reported.
    /// </summary>
    public bool newPageLoaded;
    public bool topPageLoaded;
    public bool searchPageLoaded;

    /// <summary>
    /// totalLevelsCount is taken from the first New or Top page loaded and shown for both tabs;
    /// searchLevelsCount is replaced by every Search page.
    /// </summary>
    public int totalLevelsCount;
    public int searchLevelsCount;

    /// <summary>
    /// Saved scroll positions per list; 1 is the top of a Unity vertical scrollbar, so each list
    /// opens at its top the first time.
    /// </summary>
    float newSrcollbarValue = 1f;
    float topSrcollbarValue = 1f;
    float favouriteSrcollbarValue = 1f;
    float searchSrcollbarValue = 1f;

    public enum CurrentList
    {
        New,
        Top,
        Favourite,
        Search
    }

    public CurrentList currentList;
    string searchText;

    Image selectionNew;
    Image selectionTop;
    Image selectionFavourite;
    Image selectionSearch;

    /// <summary>
    /// Waits one frame before requesting page 1 and reading viewport and prefab sizes; the loading
    /// element is created before the rows because AddVisualElement moves it below each new row.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        LevelFileManager.Instance.LevelList(1, string.Empty);

        viewport = (RectTransform)transform.Find("Viewport");
        content = (RectTransform)transform.Find("Viewport/Content");
        scrollbar = transform.Find("Scrollbar Vertical").GetComponent<Scrollbar>();
        //Load Element
        Transform loadElement = Instantiate(loadingElementPrefab, content.localPosition, loadingElementPrefab.rotation);
        loadElement.SetParent(content, false);
        loadElement.gameObject.SetActive(true);
        loadingElementText = loadElement.Find("Text").GetComponent<Text>();
        loadingElementTextCount = loadElement.Find("CountText").GetComponent<Text>();
        loadingElementImage = loadElement.GetComponentInChildren<Image>();
        loadingElement = loadElement.GetComponent<RectTransform>();
        loadingElement.anchorMin = new Vector2(loadingElement.anchorMin.x, 1f);
        loadingElement.sizeDelta = new Vector2(loadingElement.sizeDelta.x, loadingElementPrefab.rect.height);
        //Elements
        elementPrefabH = elementPrefab.rect.height;
        // Example: viewport 550 high, rows 100 high: 5.5 rows fit, so 6 + 1 = 7 rows are pooled
        // and visibleElementsRemain is |5.5 − 6| = 0.5; with a 500-high viewport it is 6 rows and
        // 0.
        visibleElementsCount = Mathf.CeilToInt(viewport.rect.height / elementPrefabH) + 1;
        visibleElementsRemain = Mathf.Abs((viewport.rect.height / elementPrefabH) - (visibleElementsCount - 1));
        elementPrefab.SetParent(content);
        for (int e = 0; e < visibleElementsCount; e++)
        {
            AddVisualElement();
        }

        // The underline images live under TopButtons of this object's parent; ChangeList and
        // SelectUnderline rely on them, and on the scrollbar, being found here first.
        selectionNew = transform.parent.Find("TopButtons/SortNewButton/SelectionLine").GetComponent<Image>();
        selectionTop = transform.parent.Find("TopButtons/SortTopButton/SelectionLine").GetComponent<Image>();
        selectionFavourite = transform.parent.Find("TopButtons/SortFavouriteButton/SelectionLine").GetComponent<Image>();
        selectionSearch = transform.parent.Find("TopButtons/SortSearchButton/SelectionLine").GetComponent<Image>();
        SelectUnderline(currentList);
    }

    /// <summary>
    /// Creates one pooled row, stacks it below the rows already made (row n at y = −n × row
    /// height), sets its minimum y anchor to the top with the prefab's height, then moves the
    /// loading element after it in sibling order and to the content's current bottom.
    /// </summary>
    public void AddVisualElement()
    {
        Transform newElement = Instantiate(elementPrefab, content.localPosition, elementPrefab.rotation);
        newElement.SetParent(content, false);
        newElement.localPosition = new Vector2(newElement.localPosition.x, -visualListElements.Count * elementPrefabH);
        visualListElements.Add(new VisualListElement(newElement.GetComponent<RectTransform>(),
                                                    newElement.Find("NumberText").GetComponent<Text>(),
                                                    newElement.Find("NameText").GetComponent<Text>(),
                                                    newElement.Find("RatingText").GetComponent<Text>(),
                                                    newElement.Find("Stars/Fill").GetComponent<RectTransform>(),
                                                    newElement.Find("VotesCountText").GetComponent<Text>(),
                                                    newElement.Find("BestScoreText").GetComponent<Text>(),
                                                    newElement.Find("BestScore").GetComponent<Text>(),
                                                    newElement.Find("DateText").GetComponent<Text>(),
                                                    newElement.Find("Downloading").gameObject,
                                                    newElement.Find("DownloadButton").gameObject,
                                                    newElement.Find("PlayButton").gameObject
                                                    ));
        Vector2 eAnchorVector = new Vector2(visualListElements[visualListElements.Count - 1].rectTransform.anchorMin.x, 1);
        Vector2 eSizeDelta = new Vector2(visualListElements[visualListElements.Count - 1].rectTransform.sizeDelta.x, elementPrefabH);
        visualListElements[visualListElements.Count - 1].rectTransform.anchorMin = eAnchorVector;
        visualListElements[visualListElements.Count - 1].rectTransform.sizeDelta = eSizeDelta;

        loadingElement.SetAsLastSibling();
        loadingElement.localPosition = new Vector2(loadingElement.localPosition.x, -content.sizeDelta.y);
    }

    /// <summary>
    /// Maps the pool onto the part of the current list under the viewport: currentListToShow is the
    /// fraction of the list above the viewport, nextListToShow the fraction down to its bottom
    /// edge. Example: 100 entries, scrollbar size 0.1, value 0.5: current 0.9 × 0.5 = 0.45, next
    /// 0.55, each entry 0.01, so entries 45 to 55 are shown. With an empty list oneElementH is
    /// infinite and no row is touched.
    /// </summary>
    public void RepositionVisualElements()
    {
        int listCount = GetCurrentList(currentList).Count;
        float oneElementH = 1f / listCount;

        float currentListToShow = Mathf.Clamp01((1f - scrollbar.size) * (1f - scrollbar.value));
        float nextListToShow = Mathf.Clamp01(scrollbar.size + ((1f - scrollbar.size) * (1f - scrollbar.value)));
        int minElement = Mathf.FloorToInt(currentListToShow / oneElementH);
        int maxElement = Mathf.CeilToInt(nextListToShow / oneElementH);

        // Past 80 % of the list, the current list's next page is requested if its counter has not
        // passed the page count and its last page has loaded; clearing the flag first blocks
        // repeat requests. Favourite is never paged here.
        if (nextListToShow > 0.8f)
        {
            if (currentList == CurrentList.New)
            {
                if (newListPages > newListPage - 1 && newPageLoaded)
                {
                    newPageLoaded = false;
                    LevelFileManager.Instance.LevelList(newListPage, string.Empty);
                }
            }
            else if (currentList == CurrentList.Top)
            {
                if (topListPages > topListPage - 1 && topPageLoaded)
                {
                    topPageLoaded = false;
                    LevelFileManager.Instance.LevelList(topListPage, string.Empty);
                }
            }
            else if (currentList == CurrentList.Search)
            {
                if (searchListPages > searchListPage - 1 && searchPageLoaded)
                {
                    searchPageLoaded = false;
                    LevelFileManager.Instance.LevelList(searchListPage, searchText);
                }
            }
        }
        for (int i = 0; i < visualListElements.Count; i++)
        {
            if (listCount > i + minElement)
            {
                // Rows that UpdateList left inactive are not refilled.
                if (!visualListElements[i].rectTransform.gameObject.activeSelf)
                    continue;

                // Near the end (less than visibleElementsRemain of an entry left below the
                // viewport) and with a list at least as long as the pool, rows fill from the
                // bottom so the last pool row holds entry maxElement − 1; otherwise row i holds
                // entry minElement + i. Each row's y is −(entry index × row height).
                if ((1f - nextListToShow) < visibleElementsRemain * oneElementH && visibleElementsCount <= GetCurrentList(currentList).Count)
                {
                    RectTransform newR = visualListElements[visualListElements.Count - 1 - i].rectTransform;
                    newR.anchoredPosition = new Vector2(0, -elementPrefabH * (maxElement - 1 - i));
                    UpdateElement(visualListElements[visualListElements.Count - 1 - i], GetCurrentList(currentList)[maxElement - 1 - i], maxElement - 1 - i);
                }
                else
                {
                    RectTransform newR = visualListElements[i].rectTransform;
                    newR.anchoredPosition = new Vector2(0, -elementPrefabH * (i + minElement));
                    UpdateElement(visualListElements[i], GetCurrentList(currentList)[i + minElement], i + minElement);
                }
            }
        }
    }

    /// <summary>
    /// Copies one entry into a row. The star fill's x anchor is vote × 0.2, so a vote of 3.5 fills
    /// 0.7 of the width and 5 fills it all. The row's GameObject name is set to the list index.
    /// </summary>
    public void UpdateElement(VisualListElement visualElement, ListElement listElement, int listIndex)
    {
        visualElement.indexNumber.text = listElement.indexNumber + ".";
        visualElement.levelName.text = listElement.levelName;
        visualElement.vote.text = listElement.vote.ToString("F1");
        visualElement.voteCount.text = "(" + listElement.voteCount + ")";
        visualElement.starsFill.anchorMax = new Vector2(0.2f * listElement.vote, visualElement.starsFill.anchorMax.y);
        visualElement.starsFill.anchoredPosition = new Vector2(0, 0);
        visualElement.bestScore.text = listElement.bestTime;
        visualElement.dateText.text = listElement.date;
        visualElement.rectTransform.gameObject.name = listIndex + "";
        // isReady picks Play or Download; an active download then shows the progress object and
        // hides Download, leaving Play as isReady set it.
        if (listElement.isReady)
        {
            visualElement.downloadButton.SetActive(false);
            visualElement.playButton.SetActive(true);
        }
        else
        {
            visualElement.downloadButton.SetActive(true);
            visualElement.playButton.SetActive(false);
        }
        if (listElement.isDownloading)
        {
            visualElement.downloading.SetActive(true);
            visualElement.downloadButton.SetActive(false);
        }
        else
            visualElement.downloading.SetActive(false);
    }

    /// <summary>
    /// A time of 0 means no best time and shows a placeholder. The display number is the list's
    /// count plus one, so numbers follow insertion order from 1.
    /// </summary>
    public void AddElement(CurrentList list, int id, string levelName, float vote, int voteCount, string link, string date, string fileName = "", float time = 0f)
    {
        string bestTime;
        if (time != 0f)
        {
            bestTime = Timer.GetTimerPublic(time);
        }
        else
        {
            bestTime = "--:--:--";
        }

        ListElement newElement = new ListElement(GetCurrentList(list).Count + 1, id, levelName, vote, voteCount, link, fileName, bestTime, date);

        // Favourite entries are always ready; others become ready when a favourite shares their
        // link, taking its file name, with the last matching favourite winning.
        if (list == CurrentList.Favourite)
        {
            newElement.isReady = true;
        }
        else
        {
            foreach (ListElement l in listFavourite)
            {
                if (l.link == link)
                {
                    newElement.isReady = true;
                    newElement.fileName = l.fileName;
                }
            }

        }
        GetCurrentList(list).Add(newElement);
    }

    /// <summary>
    /// Switches the shown list. Reselecting the current New, Top or Favourite tab returns at once
    /// when searchInput differs from searchText, which with the default empty input holds while
    /// searchText is null or a past query.
    /// </summary>
    public void ChangeList(UserLevelsList.CurrentList list, string searchInput = "")
    {
        if (list == currentList && currentList != CurrentList.Search && searchText != searchInput)
            return;

        // The outgoing list's scroll position is saved, clamped to 0..1, before currentList
        // changes.
        if (currentList == CurrentList.New)
        {
            newSrcollbarValue = Mathf.Clamp01(scrollbar.value);
        }
        else if (currentList == CurrentList.Top)
        {
            topSrcollbarValue = Mathf.Clamp01(scrollbar.value);
        }
        else if (currentList == CurrentList.Search)
        {
            searchSrcollbarValue = Mathf.Clamp01(scrollbar.value);
        }
        else if (currentList == CurrentList.Favourite)
        {
            favouriteSrcollbarValue = Mathf.Clamp01(scrollbar.value);
        }
        currentList = list;

        if (currentList == CurrentList.New)
        {
            if (listNew.Count == 0)
            {
                // A request that left the list empty (e.g. one answered "not logged in") has
                // already advanced the page counter, so it starts again from the first page, as a
                // new search does.
                newListPage = 1;
                LevelFileManager.Instance.LevelList(1, string.Empty);
            }
        }
        else if (currentList == CurrentList.Top)
        {
            // Same restart from page 1 as for New.
            if (listTop.Count == 0)
            {
                topListPage = 1;
                LevelFileManager.Instance.LevelList(1, string.Empty);
            }
        }
        else if (currentList == CurrentList.Search && !string.IsNullOrEmpty(searchInput))
        {
            // Search requests only for a non-empty input that differs from the last query; an
            // empty input keeps the existing results. A new query clears old results and restarts
            // at page 1.
            if (searchText != searchInput)
            {
                listSearch.Clear();
                searchListPage = 1;
                LevelFileManager.Instance.LevelList(searchListPage, searchInput);
                searchText = searchInput;
            }
        }
        //best time
        if (currentList == CurrentList.Favourite)
        {
            // Favourite rows show the best time in place of the vote text, stars and vote count,
            // the other lists the reverse; this is applied to every pooled row, hidden ones
            // included.
            for (int i = 0; i < visualListElements.Count; i++)
            {
                visualListElements[i].bestScore.enabled = true;
                visualListElements[i].bestScoreText.enabled = true;
                visualListElements[i].vote.enabled = false;
                visualListElements[i].starsFill.parent.gameObject.SetActive(false);
                visualListElements[i].voteCount.enabled = false;
            }
        }
        else
        {
            for (int i = 0; i < visualListElements.Count; i++)
            {
                visualListElements[i].bestScore.enabled = false;
                visualListElements[i].bestScoreText.enabled = false;
                visualListElements[i].vote.enabled = true;
                visualListElements[i].starsFill.parent.gameObject.SetActive(true);
                visualListElements[i].voteCount.enabled = true;
            }
        }
        // UpdateList is called without loadedPage, so it also restores the saved scroll position
        // of the new list.
        SelectUnderline(currentList);
        UpdateList(currentList);
    }

    /// <summary>
    /// Clears all four underlines and enables the one for list; an undefined value leaves none
    /// shown.
    /// </summary>
    void SelectUnderline(UserLevelsList.CurrentList list)
    {
        selectionNew.enabled = false;
        selectionTop.enabled = false;
        selectionFavourite.enabled = false;
        selectionSearch.enabled = false;
        switch (list)
        {
            case UserLevelsList.CurrentList.New:
                {
                    selectionNew.enabled = true;
                    break;
                }
            case UserLevelsList.CurrentList.Top:
                {
                    selectionTop.enabled = true;
                    break;
                }
            case UserLevelsList.CurrentList.Favourite:
                {
                    selectionFavourite.enabled = true;
                    break;
                }
            case UserLevelsList.CurrentList.Search:
                {
                    selectionSearch.enabled = true;
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Redraws rows and sizes content only when list is the one shown, then updates page state and
    /// the loading element for list either way.
    /// </summary>
    public void UpdateList(UserLevelsList.CurrentList list, bool loadedPage = false)
    {
        if (list == currentList)
        {
            // Content height restarts at 0 and grows by one row per entry: raising offsetMax.y
            // moves the top edge up and moving the position down by the same amount puts it back,
            // so only the bottom extends; 20 entries of height 100 give 2000.
            content.sizeDelta = new Vector2(content.sizeDelta.x, 0);
            for (int v = 0; v < visualListElements.Count; v++)
            {
                visualListElements[v].rectTransform.gameObject.SetActive(false);
            }

            for (int i = 0; i < GetCurrentList(currentList).Count; i++)
            {
                // Only the first pool-size entries get a row here; RepositionVisualElements fills
                // rows for deeper scroll positions.
                if (i < visualListElements.Count && !visualListElements[i].rectTransform.gameObject.activeSelf)
                {
                    visualListElements[i].rectTransform.gameObject.SetActive(true);
                    UpdateElement(visualListElements[i], GetCurrentList(currentList)[i], i);
                }
                content.offsetMax = new Vector2(content.offsetMax.x, content.offsetMax.y + elementPrefabH);
                content.localPosition = new Vector3(0, content.localPosition.y - elementPrefabH, 0);
            }
        }

        // A true loadedPage means a server page has just been added; it keeps that list's page
        // count, reopens page requests for it and shows the total count.
        if (loadedPage)
        {
            if (list == CurrentList.New)
            {
                newPageLoaded = true;
                newListPages = LevelFileManager.Instance.dataRecieved.d.pages;
                // The total is kept from the first New or Top page only, so later pages do not
                // change it.
                if (totalLevelsCount == 0)
                {
                    totalLevelsCount = LevelFileManager.Instance.dataRecieved.d.count;
                }
            }
            else if (list == CurrentList.Top)
            {
                topPageLoaded = true;
                topListPages = LevelFileManager.Instance.dataRecieved.d.pages;
                if (totalLevelsCount == 0)
                {
                    totalLevelsCount = LevelFileManager.Instance.dataRecieved.d.count;
                }
            }
            else if (list == CurrentList.Search)
            {
                searchPageLoaded = true;
                searchListPages = LevelFileManager.Instance.dataRecieved.d.pages;
                searchLevelsCount = LevelFileManager.Instance.dataRecieved.d.count;
                if (list == currentList)
                {
                    loadingElementTextCount.text = searchLevelsCount + "";
                }
            }

            if (list == currentList)
            {
                loadingElementTextCount.text = LevelFileManager.Instance.dataRecieved.d.count + "";
                loadingElementImage.enabled = false;
                loadingElementTextCount.enabled = true;
                loadingElementText.enabled = true;
            }
        }
        else
        {
            // Without loadedPage the spinner shows unless a stored count exists for the list;
            // Favourite always shows its local count. Setting scrollbar.value restores the list's
            // saved position.
            loadingElementImage.enabled = true;
            loadingElementTextCount.enabled = false;
            loadingElementText.enabled = false;

            if (list == CurrentList.New)
            {
                scrollbar.value = newSrcollbarValue;
                if (totalLevelsCount != 0)
                {
                    loadingElementTextCount.text = totalLevelsCount + "";
                    loadingElementImage.enabled = false;
                    loadingElementTextCount.enabled = true;
                    loadingElementText.enabled = true;
                }
            }
            else if (list == CurrentList.Top)
            {
                scrollbar.value = topSrcollbarValue;
                if (totalLevelsCount != 0)
                {
                    loadingElementTextCount.text = totalLevelsCount + "";
                    loadingElementImage.enabled = false;
                    loadingElementTextCount.enabled = true;
                    loadingElementText.enabled = true;
                }
            }
            else if (list == CurrentList.Search)
            {
                scrollbar.value = searchSrcollbarValue;
                if (searchLevelsCount != 0)
                {
                    loadingElementTextCount.text = searchLevelsCount + "";
                    loadingElementImage.enabled = false;
                    loadingElementTextCount.enabled = true;
                    loadingElementText.enabled = true;
                }
            }
            else if (list == CurrentList.Favourite)
            {
                scrollbar.value = favouriteSrcollbarValue;
                loadingElementTextCount.text = listFavourite.Count + "";
                loadingElementImage.enabled = false;
                loadingElementTextCount.enabled = true;
                loadingElementText.enabled = true;
            }
        }

        // The loading element follows the content's new bottom.
        loadingElement.localPosition = new Vector2(loadingElement.localPosition.x, -content.sizeDelta.y);
    }

    /// <summary>
    /// Advances the page counter of the current list; Favourite has none. With the check in
    /// RepositionVisualElements, requests stop once the counter passes the page count, e.g. page 4
    /// of 3 gives 3 &gt; 3, which is false.
    /// </summary>
    public void NextPage()
    {
        if (currentList == CurrentList.New)
        {
            newListPage++;
        }
        else if (currentList == CurrentList.Top)
        {
            topListPage++;
        }
        else if (currentList == CurrentList.Search)
        {
            searchListPage++;
        }
    }

    /// <summary>
    /// Marks the entry at levelElementIndex in the shown list as downloading and hands its link,
    /// index and data to LevelFileManager.DownloadLevel. The same link in the other of New and Top
    /// is marked too, first match only; Search and Favourite entries are not.
    /// </summary>
    public void Download(int levelElementIndex)
    {
        ListElement downloadElement = GetCurrentList(currentList)[levelElementIndex];
        downloadElement.isDownloading = true;
        LevelFileManager.Instance.DownloadLevel(downloadElement.link, levelElementIndex, downloadElement.id, downloadElement.levelName, downloadElement.vote, downloadElement.voteCount);

        if (GetCurrentList(currentList) == listNew)
        {
            foreach (ListElement l in listTop)
            {
                if (l.link == downloadElement.link)
                {
                    l.isDownloading = true;
                    break;
                }
            }
        }
        else if (GetCurrentList(currentList) == listTop)
        {
            foreach (ListElement l in listNew)
            {
                if (l.link == downloadElement.link)
                {
                    l.isDownloading = true;
                    break;
                }
            }
        }
        RepositionVisualElements();
    }

    /// <summary>
    /// Completes a download begun by Download. levelElementIndex is read against the list shown
    /// now, so it names the same entry only if that list has not changed since. The same entry
    /// object is put first in Favourite, so its flags and file name are shared with the list it
    /// came from.
    /// </summary>
    public void DownloadFinished(int levelElementIndex, string fileName)
    {
        ListElement downloadElement = GetCurrentList(currentList)[levelElementIndex];
        downloadElement.isDownloading = false;
        downloadElement.isReady = true;
        downloadElement.fileName = fileName;

        listFavourite.Insert(0, downloadElement);

        if (GetCurrentList(currentList) == listNew)
        {
            foreach (ListElement l in listTop)
            {
                if (l.link == downloadElement.link)
                {
                    l.isReady = true;
                    l.isDownloading = false;
                    l.fileName = fileName;
                    break;
                }
            }
        }
        else if (GetCurrentList(currentList) == listTop)
        {
            foreach (ListElement l in listNew)
            {
                if (l.link == downloadElement.link)
                {
                    l.isReady = true;
                    l.isDownloading = false;
                    l.fileName = fileName;
                    break;
                }
            }
        }
        RepositionVisualElements();
    }

    /// <summary>
    /// These look up the shown list by index; an index outside it throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetLevelName(int levelElementIndex)
    {
        return GetCurrentList(currentList)[levelElementIndex].levelName;
    }

    public string GetLevelFileName(int levelElementIndex)
    {
        return GetCurrentList(currentList)[levelElementIndex].fileName;
    }

    public int GetLevelID(int levelElementIndex)
    {
        return GetCurrentList(currentList)[levelElementIndex].id;
    }

    public float GetLevelVote(int levelElementIndex)
    {
        return GetCurrentList(currentList)[levelElementIndex].vote;
    }

    /// <summary>
    /// Maps a tab to its data list; the null default is reached only by values outside the four
    /// defined ones.
    /// </summary>
    public List<ListElement> GetCurrentList(CurrentList list)
    {
        switch (list)
        {
            case CurrentList.New:
                return listNew;
            case CurrentList.Top:
                return listTop;
            case CurrentList.Favourite:
                return listFavourite;
            case CurrentList.Search:
                return listSearch;
            default:
                return null;
        }
    }
}
