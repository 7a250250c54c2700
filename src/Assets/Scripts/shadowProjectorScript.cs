/*
 * Slides a Projector up or down in 15-unit steps every 0.03 seconds. hide() enables the projector
 * and lowers it until it reaches originalypos, then snaps it exactly there. show() raises it until
 * it is more than 500 units above that height, then disables the projector. isAnimating stays true
 * while either slide runs.
 */
using UnityEngine;
using System.Collections;

public class shadowProjectorScript : MonoBehaviour {

    public Vector3 originalypos;

    /// <summary>
    /// Holds the running slide, so a new hide or show call stops it before starting the other and
    /// the two never fight over the position.
    /// </summary>
    System.Collections.IEnumerator coroutine;
    public bool isAnimating;

    public void hide()
    {
        gameObject.SetActive(true);
        isAnimating = true;
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = hideCoroutine();
        GetComponent<Projector>().enabled = true;
        StartCoroutine(coroutine);
    }

    public void show()
    {
        gameObject.SetActive(true);
        isAnimating = true;
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = showCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator hideCoroutine()
    {
        do
        {
            transform.Translate(new Vector3(0, -15, 0));
            yield return new WaitForSeconds(0.03f);
        }
        while (transform.position.y > originalypos.y);
        transform.position = originalypos;
        isAnimating = false;
    }

    IEnumerator showCoroutine()
    {
        do
        {
            transform.Translate(new Vector3(0, 15, 0));
            yield return new WaitForSeconds(0.03f);
        }
        while (transform.position.y <= (originalypos.y + 500));
        GetComponent<Projector>().enabled = false;
        isAnimating = false;
    }
}
