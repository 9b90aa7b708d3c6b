/*
 * Shows the player's TimeCount on OnTime difficulty, or PointCount otherwise, on a child TextMesh
 * named Score, refreshed every 0.95 seconds.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Player;
using UnityEngine;

public class TV : MonoBehaviour
{
    private TextMesh text;
    private PointManager pointManager;
    private bool showTime;

    private void Start()
    {
        // Read once at start, so a later difficulty change does not switch what is shown.
        showTime = SaveManager.CurrentManager.GetSettings().Difficult == SaveManager.DifficultLevel.OnTime;
        text = transform.FindChild("Score").GetComponent<TextMesh>();
        var player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            pointManager = player.GetComponent<Ball>().PointManager;
        }
        StartCoroutine(UpdateScore());
    }

    private IEnumerator UpdateScore()
    {
        // When no Player existed at Start, the text is blanked and the lookup retried once after
        // three seconds; if it still fails the coroutine ends and the text stays empty.
        if (pointManager == null)
        {
            text.text = string.Empty;
            yield return new WaitForSeconds(3);
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                pointManager = player.GetComponent<Ball>().PointManager;
            }
            else
            {
                yield break;
            }
        }
        while (true)
        {
            yield return new WaitForSeconds(0.95f);
            if (showTime)
            {
                text.text = pointManager.TimeCount.ToString();
            }
            else
            {
                text.text = pointManager.PointCount.ToString();
            }
        }
    }
}
