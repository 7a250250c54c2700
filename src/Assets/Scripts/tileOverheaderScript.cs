/*
 * Drives a tile's floating UI: at start it places itself above the parent tile, and on request it
 * shows a prospection progress bar and a building-count label. A coroutine feeds the bar by
 * polling the player faction's per-tile prospection progress every 0.1 seconds while the bar is
 * active. Each enable/disable pair is guarded by a flag, so repeated calls do nothing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class tileOverheaderScript : MonoBehaviour {

    int i;
    public Sprite cenas;
    PlayerFactionScript playerFaction;
    IEnumerator prospectBarCoroutine;
    bool prospectionDone;
    bool prospectionBarIsActive;
    bool maxBuildingsIndicatorIsActive;
    float prospection;


    // Use this for initialization
    void Start()
    {
        // The height scales by 600 plus 20, so a tile height of 1 puts the overhead at 620; x and
        // z follow the parent tile.
        GetComponent<RectTransform>().position = new Vector3(transform.parent.position.x, (GetComponentInParent<TileScript>().height * 600) + 20, transform.parent.position.z);
    }

    IEnumerator prospectionBarRoutine()
    {
        
        while (prospectionBarIsActive)
        {
            yield return new WaitForSeconds(0.1f);
            // tileNum is read as one-based, so tile 1 uses index 0; progress runs from 0 to 100,
            // so 50 fills half the bar.
            prospection = playerFaction.tileProspectionProgress[transform.parent.GetComponent<TileScript>().tileNum-1];
            transform.Find("prospectionBar").GetComponent<Image>().fillAmount = prospection / 100;

            if (!prospectionDone && prospection >= 100)
            {
                prospectionDone = true;
                Destroy(transform.Find("prospectionBar").gameObject);
                transform.Find("prospectionBarDone").gameObject.SetActive(true);
                transform.Find("prospectionBarDone").gameObject.name = "prospectionBar";
            }
        }
    }

    public void enableProspectionBar(PlayerFactionScript PF)
    {
        if (!prospectionBarIsActive)
        {
            prospectionBarIsActive = true;
            playerFaction = PF;
            transform.Find("prospectionBar").gameObject.SetActive(true);
            transform.Find("greybar").gameObject.SetActive(true);
            prospectBarCoroutine = prospectionBarRoutine();
            StartCoroutine(prospectBarCoroutine);
        }
    }

    public void disableProspectionBar()
    {
        if (prospectionBarIsActive)
        {
            prospectionBarIsActive = false;
            transform.Find("prospectionBar").gameObject.SetActive(false);
            transform.Find("greybar").gameObject.SetActive(false);
            if (prospectBarCoroutine != null)
            {
                StopCoroutine(prospectBarCoroutine);
            }
        }
    }

    public void enableMaxBuildingsIndicator(int buildingsCount)
    {
        if (!maxBuildingsIndicatorIsActive)
        {
            maxBuildingsIndicatorIsActive = true;
            transform.Find("buildingsBackground").gameObject.SetActive(true);
            transform.Find("buildingsText").gameObject.SetActive(true);
            // Shows the count against a fixed limit of 2, so a count of 1 reads as buildings, then
            // 1 / 2 on the next line.
            transform.Find("buildingsText").GetComponent<Text>().text = "buildings\n" + buildingsCount + " / 2";
        }
    }

    public void disableMaxBuildingsIndicator()
    {
        if (maxBuildingsIndicatorIsActive)
        {
            maxBuildingsIndicatorIsActive = false;
            transform.Find("buildingsBackground").gameObject.SetActive(false);
            transform.Find("buildingsText").gameObject.SetActive(false);
        }
    }

}
