/*
 * Runs a level's collectibles, score and countdown. It finds objects tagged Point and Time, spins
 * them and moves them up and down, adds 50 points or 2 seconds when GetPoint or GetTime receives
 * their collider, and fades them out. Score and time are static, so they last across scenes until
 * Reset sets them again. Time counts toward the score only on OnTime difficulty or on
 * LevelAlwaysWithTime levels; elsewhere Time pickups are hidden and 600 extra seconds are added.
 * SavePoints reports the level's end, turns the remaining time into bonus score and stores a new
 * best score and the setting's total.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Steamwork.NET;
using Assets.Scripts.Utilities;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PointManager : MonoBehaviour
{
    private const float AddPointCount = 50f;
    private const float StartPointCount = 0f;
    private const float AddTimeCount = 2f;
    public static float pointCount { get; private set; }

    const   float AddTimeResetCount = 3f
          , AddTimeAfterResetCount = 5f
          , AddTimeAfterResetMaxCount = 20f;
    
    public const int CoefTime = 25;
    
    public static string[] LevelWithoutTime = {
        "0-1",
        "0-2",
        "0-3"
    };

    public static string[] LevelAlwaysWithTime = {
        "0-4"
    };

    public static float timeCount { get; private set; }

    /// <summary>
    /// Starting seconds on the timer, keyed by LevelTransit's current level name; Reset and
    /// SavePoints index this directly, so a level missing from it throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, float> levelsTimes = new Dictionary<string, float>() {
        {"0-1", 520f},
        {"0-2", 520f},
        {"0-3", 520f},
        {"0-4", 30f},
        {"0-5", 220f},
        {"0-6", 220f},
        {"0-7", 220f},
        {"0-8", 220f},
        {"0-9", 220f},
        {"1-1", 30f},
        {"1-2", 40f},
        {"1-3", 30f},
        {"1-4", 30f},
        {"1-5", 30f},
        {"1-6", 40f},
        {"1-7", 30f},
        {"1-8", 40f},
        {"1-9", 50f},
        {"2-1", 30f},
        {"2-2", 40f},
        {"2-3", 40f},
        {"2-4", 30f},
        {"2-5", 40f},
        {"2-6", 40f},
        {"2-7", 30f},
        {"2-8", 30f},
        {"2-9", 220f},
        {"3-1", 30f},
        {"3-2", 50f},
        {"3-3", 40f},
        {"3-4", 50f},
        {"3-5", 50f},
        {"3-6", 40f},
        {"3-7", 40f},
        {"3-8", 40f},
        {"3-9", 40f},
        {"4-1", 60f},
        {"4-2", 50f},
        {"4-3", 40f},
        {"4-4", 60f},
        {"4-5", 60f},
        {"4-6", 60f},
        {"4-7", 50f},
        {"4-8", 50f},
        {"4-9", 220f}
    };

    public int PointCount { get { return Mathf.FloorToInt(pointCount); } }

    public int TimeCount { get { return Mathf.FloorToInt(timeCount); } }

    /// <summary>
    /// Both the maximum distance from the start position and the starting vertical speed of every
    /// point.
    /// </summary>
    private float positionMagic = 0.5f;

    private GameObject[] points;
    private Vector3[] startPositions;
    private float[] speed;
    private bool timerEnable = true;
    private int resetCount = 0;
    private float addTime = 0f;

    private float totalPointOnLevel;
    private void Start()
    {
        var activePoints = GameObject.FindGameObjectsWithTag("Point");
        // Highest score reachable from points alone; Time objects are not counted. Reaching it in
        // GetPoint triggers the collect achievement.
        totalPointOnLevel = activePoints.Length * AddPointCount;
        var difficult = SaveManager.CurrentManager.GetSettings().Difficult;
        var timePoints = GameObject.FindGameObjectsWithTag("Time");
        
        // Time pickups stay active only on OnTime difficulty or on LevelAlwaysWithTime levels; a
        // null difficulty counts as not OnTime.
        if (!(difficult?.Equals(SaveManager.DifficultLevel.OnTime) ?? false) && !LevelAlwaysWithTime.Contains(LevelTransit.Instance.GetCurrentLevelName()))
            foreach (var go in timePoints)
                go.SetActive(false);
        
        // Only on OnTime difficulty are Time pickups animated and reset along with the points; on
        // a LevelAlwaysWithTime level they stay active but are left out of points.
        points = difficult?.Equals(SaveManager.DifficultLevel.OnTime) ?? false
            ? activePoints.Concat(timePoints).ToArray()
            : activePoints;
        
        startPositions = points.Select(p => p.transform.position).ToArray();
        speed = new float[startPositions.Length];
        for (int i = 0; i < speed.Length; i++)
            speed[i] = positionMagic;
        
        Reset();
    }

    // Всплытие-опускание + вращение монеток
    private void Update()
    {
        if (timerEnable)
            timeCount -= Time.deltaTime;

        for (int i = 0; i < points.Length; i++)
        {
            points[i].transform.Rotate(Vector3.up, 35 * Time.smoothDeltaTime);
            
            var pos = points[i].transform.position;
            // A Lerp weighted by smoothDeltaTime moves y by about speed times the frame time, e.g.
            // 0.5 * 0.02 = 0.01 per frame at 50 fps; once the point is 0.5 or more from its start,
            // the direction flips.
            pos.y = Mathf.Lerp(pos.y, pos.y + speed[i], Time.smoothDeltaTime);
            if (Vector3.Distance(startPositions[i], pos) >= Mathf.Abs(positionMagic))
                speed[i] = -speed[i];
            points[i].transform.position = pos;
        }
    }

    public void GetPoint(Collider pointCollider)
    {
        pointCount += AddPointCount;
        pointCollider.enabled = false;

        foreach (var renderer in pointCollider.GetComponentsInChildren<Renderer>())
            foreach (var mat in renderer.materials)
                mat.DOFloat(1f, "_Cutoff", 2.5f).OnComplete(() =>
                {
                    if (pointCollider != null) pointCollider.gameObject.SetActive(false);
                });

        // The score reaches this sum on the last point collected since the last Reset.
        if (totalPointOnLevel <= pointCount)
        {
            AchivementManager.Instance.CollectPoint(LevelTransit.Instance.GetCurrentLevelName());
        }
    }

    public void GetTime(Collider pointCollider)
    {
        timeCount += AddTimeCount;
        pointCollider.enabled = false;

        foreach (var renderer in pointCollider.GetComponentsInChildren<Renderer>())
            foreach (var mat in renderer.materials)
                mat.DOFloat(1f, "_Cutoff", 2.5f).OnComplete(() =>
                {
                    if (pointCollider != null) pointCollider.gameObject.SetActive(false);
                });
    }
    
    public void SavePoints()
    {
        var difficult = SaveManager.CurrentManager.GetSettings().Difficult;
        // This value is computed from timeCount before it is zeroed or reduced below. Outside
        // timed play the base time holds the 600 s that Reset added.
        AchivementManager.Instance.EndLevel(LevelTransit.Instance.GetCurrentLevelName(),
            levelsTimes[LevelTransit.Instance.GetCurrentLevelName()]
            + ((difficult?.Equals(SaveManager.DifficultLevel.OnTime) ?? false) || LevelAlwaysWithTime.Contains(LevelTransit.Instance.GetCurrentLevelName()) ? 0 : 600)
            - timeCount);
        var currentLevelName = LevelTransit.Instance.GetCurrentLevelName();
        // On LevelWithoutTime levels, and outside timed play, the time bonus is dropped: timeCount
        // becomes 0.0001, and after addTime is subtracted and the value clamped, TimeCount floors
        // it to 0.
        if (LevelWithoutTime.Contains(currentLevelName) || (!(difficult?.Equals(SaveManager.DifficultLevel.OnTime) ?? false) && !LevelAlwaysWithTime.Contains(LevelTransit.Instance.GetCurrentLevelName())))
        {
            timerEnable = false;
            timeCount = 0.0001f;
        }

        // The reset time that Reset added is taken back out, so it lengthens the run without
        // raising the bonus; the clamp keeps the bonus from going negative.
        timeCount -= addTime;
        if (timeCount < 0) timeCount = 0;

        var save = SaveManager.CurrentManager.GetSaveData();
        // Score is PointCount + 25 * TimeCount, e.g. 150 points with 10.7 s left gives 150 + 250 =
        // 400; it is saved only when it beats the stored best or none is stored.
        if (!save.Scores.ContainsKey(currentLevelName) || save.Scores[currentLevelName] < PointCount + CoefTime*TimeCount)
        {
            save.ChangeScore(currentLevelName, PointCount + CoefTime*TimeCount);
            SaveManager.CurrentManager.SavePlayerSaveData(save);
            
            var setting = currentLevelName.Split('-');
            // The setting's leaderboard value is the sum of every stored best score whose name has
            // the same number before the dash.
            var scores = save.Scores
                .Where(p => p.Key.Split('-')[0] == setting[0])
                .Select(v => v.Value)
                .ToArray();
            SteamController.Instance.SaveResult(setting[0], scores.Sum());
        }
    }

    public void Reset(bool resetByTime = false)
    {
        pointCount = StartPointCount;

        if (resetByTime)
        {
            resetCount++;
            pointCount = StartPointCount;
            // resetCount is an int but the modulo runs in float; every third timed reset adds 5 s,
            // so resets 3, 6, 9 and 12 bring addTime to 5, 10, 15 and 20, and the cap holds it at
            // 20 after that.
            addTime += resetCount != 0 && Math.Abs(resetCount % AddTimeResetCount) < 0.001 ? AddTimeAfterResetCount : 0;
            if (addTime > AddTimeAfterResetMaxCount) addTime = AddTimeAfterResetMaxCount;
        }

        // The timer starts from the level's base time plus addTime, with 600 s more outside timed
        // play, matching the checks in Start and SavePoints.
        timeCount = levelsTimes[LevelTransit.Instance.GetCurrentLevelName()] + addTime;

        var setting = SaveManager.CurrentManager.GetSettings();
        var difficult = setting.Difficult;
        
        if (!(difficult?.Equals(SaveManager.DifficultLevel.OnTime) ?? false) && !LevelAlwaysWithTime.Contains(LevelTransit.Instance.GetCurrentLevelName()))
            timeCount += 600;

        foreach (var go in points)
            go.SetActive(true);

        foreach (var point in points)
        {
            point.GetComponent<Collider>().enabled = true;
            point.SetActive(true);
            foreach (var renderer in point.GetComponentsInChildren<Renderer>())
                foreach (var mat in renderer.materials)
                {
                    // DORewind resets any fade still running from GetPoint or GetTime, and a
                    // cutoff of 0 shows the material again; the collider and the object were
                    // re-enabled above, so the point can be picked up again.
                    mat.DORewind(true);
                    mat.SetFloat("_Cutoff", 0f);
                }
        }
    }
}
