/*
 * Shows the player's friends on the level map as bubbles with their profile photos. After the
 * saved-game manager reports a successful load or save with data on the server, it posts the other
 * users' ids to a progress service, parses one "id:level" line per friend, and waits for the level
 * map. It then places a bubble per friend at the point of the level after the one they completed.
 * Friends sharing a point are spread side by side and get a grouping button, and photos arrive
 * later through each user's OnProfileImageLoaded event. OnGetFriendProgressComplete reports true
 * after a non-empty response is processed and false otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Placement record for one friend: their user entry, highest completed level, bubble instance and
/// the index of the map point it sits on.
/// </summary>
[Serializable]
public class FriendInfo
{
    public FBUser fbScore;
    public int levelComplete;
    public Transform transform;
    public int levelMapPointIndex;
}

public class FBFriendProgress : Singlet<FBFriendProgress>
{
    private readonly string url = "https://game-backend.example/sc/getFBProgress.php";
    public Transform friendGameObjectTemplate;
    public Vector3 placementOffset = new Vector3(0f, 0.425f, 0f);
    public Vector3 offset = new Vector3(0.1f, 0f, 0.1f);
    public Action<bool> OnGetFriendProgressComplete;

    public List<FriendInfo> friendInfo = new List<FriendInfo>();

    void OnEnable()
    {
        // Subscribes only when the feature is on and a bubble template is assigned; without both,
        // no request is ever made.
        if (GameParameters.Instance.showFriendProgress && friendGameObjectTemplate != null)
        {
            Singlet<SavedGameManager>.Instance.OnGetInfoComplete += OnScoreLoaded;
            Singlet<SavedGameManager>.Instance.OnSaveComplete += OnScoreLoaded;
        }
    }

    void OnDisable()
    {
        if (Singlet<SavedGameManager>.IsReady())
        {
            Singlet<SavedGameManager>.Instance.OnGetInfoComplete -= OnScoreLoaded;
            Singlet<SavedGameManager>.Instance.OnSaveComplete -= OnScoreLoaded;
        }
    }

    void OnScoreLoaded(bool isSucceeded)
    {
        if (isSucceeded && Singlet<SavedGameManager>.Instance.dataExistsOnServer)
        {
            // Both handlers are removed before the coroutine starts, so the fetch runs once. A
            // failed load or one without server data leaves them in place for the next event.
            Singlet<SavedGameManager>.Instance.OnGetInfoComplete -= OnScoreLoaded;
            Singlet<SavedGameManager>.Instance.OnSaveComplete -= OnScoreLoaded;
            StartCoroutine(GetFriendInfo());
        }
    }

    IEnumerator GetFriendInfo(Action callback = null)
    {
        StringBuilder sb = new StringBuilder();

        int iter = 0;
        // Builds a comma-separated id list of every known user except the player; for example,
        // users me, A and B give "A,B". The counter only decides when a comma is needed.
        foreach (KeyValuePair<string, FBUser> user in Singlet<FBManager>.Instance.users)
        {
            if (user.Key == Singlet<FBManager>.Instance.userID)
                continue;

            if (iter > 0)
                sb.Append(",");

            sb.Append(user.Value.userId);

            ++iter;
        }

        // With no other users there is nothing to ask for, so the callback reports false and no
        // request is sent.
        if (sb.Length == 0)
        {
            if (OnGetFriendProgressComplete != null) OnGetFriendProgressComplete(false);
            yield break;
        }

        if (Debug.isDebugBuild) Debug.Log(sb.ToString());

        WWWForm form = new WWWForm();
        form.AddField("SubmitFromGame", "StarChasers");
        form.AddField("FacebookID", sb.ToString());

        WWW www = new WWW(url, form);
        yield return www;

        string[] lines = null;
        if (string.IsNullOrEmpty(www.error))
        {
            if (string.IsNullOrEmpty(www.text))
            {
                if (Debug.isDebugBuild) Debug.Log("FriendProgress - www.text is empty.");
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FriendProgress results: " + www.text);
                // Trim removes the trailing newline so the last line is not empty; a network error
                // or an empty body leaves lines null.
                lines = www.text.Trim().Split('\n');
            }
        }

        www.Dispose();

        if (lines != null && lines.Length > 0)
        {
            // Positions come from the level map's points, so placement waits frame by frame until
            // the map finishes initialising.
            while (!Singlet<LevelMap>.Instance.initComplete)
                yield return null;

            for (int i = 0; i < lines.Length; ++i)
            {
                string[] pair = lines[i].Split(':');
                // Lines without a colon are skipped.
                if (pair.Length > 1)
                {
                    FriendInfo fi = new FriendInfo();

                    fi.fbScore = Singlet<FBManager>.Instance.users[pair[0]];

                    if (fi.fbScore != null)
                    {
                        fi.levelComplete = int.Parse(pair[1]);

                        fi.transform = (Transform)Instantiate(friendGameObjectTemplate);
                        fi.transform.SetParent(transform, false);
                        fi.transform.gameObject.layer = Layers.UI; // UI

                        fi.fbScore.OnProfileImageLoaded += HandleOnProfileImageLoaded;
                        fi.fbScore.LoadProfileImage(FacebookProfileImageSize.square);

                        // The bubble goes to the next level's point; for example, a friend who
                        // completed level 4 is placed at level 5's point. A negative index falls
                        // back to the first point.
                        fi.levelMapPointIndex = Singlet<LevelMap>.Instance.GetLevelMapPointIndex(fi.levelComplete + 1);

                        if (fi.levelMapPointIndex < 0)
                            fi.levelMapPointIndex = 0;
                    }

                    friendInfo.Add(fi);
                }
            }

            PositionBubbles();
            ShowBubbles();
            if (OnGetFriendProgressComplete != null) OnGetFriendProgressComplete(true);
            yield break;
        }

        if (OnGetFriendProgressComplete != null) OnGetFriendProgressComplete(false);
    }

    void HandleOnProfileImageLoaded(FBUser obj)
    {
        obj.OnProfileImageLoaded -= HandleOnProfileImageLoaded;
        // The sprite takes the 50x50 region at the texture's origin, with a centred pivot.
        Rect photoBounds = new Rect(0, 0, 50, 50);
        Vector2 photoPivot = new Vector2(0.5f, 0.5f);

        // Only the first friend with a matching id gets the photo. The handler was removed above,
        // so each user's event reaches this once.
        for (int i = 0; i < friendInfo.Count; ++i)
        {
            if (friendInfo[i].fbScore.userId == obj.userId)
            {
                if (Debug.isDebugBuild) Debug.Log("Display facebook photo userID: " + friendInfo[i].fbScore.userId + " obj userID: " + obj.userId);
                friendInfo[i].transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sprite = Sprite.Create(obj.GetProfileImage(FacebookProfileImageSize.square), photoBounds, photoPivot);
                break;
            }
        }
    }

    void PositionBubbles()
    {
        // The first pass counts friends per map point; the second places each friend in turn,
        // using bubbleCountUsed as a running slot counter per point.
        Dictionary<int, int> bubbleCount = new Dictionary<int, int>();
        Dictionary<int, int> bubbleCountUsed = new Dictionary<int, int>();

        if (Debug.isDebugBuild) Debug.Log(friendInfo.Count);
        for (int i = 0; i < friendInfo.Count; ++i)
        {
            if (bubbleCount.ContainsKey(friendInfo[i].levelMapPointIndex))
            {
                bubbleCount[friendInfo[i].levelMapPointIndex] += 1;
            }
            else
            {
                bubbleCount.Add(friendInfo[i].levelMapPointIndex, 1);
                bubbleCountUsed.Add(friendInfo[i].levelMapPointIndex, 0);
            }
        }

        for (int i = 0; i < friendInfo.Count; ++i)
        {
            int usedBubbles = bubbleCountUsed[friendInfo[i].levelMapPointIndex];
            int totalBubbles = bubbleCount[friendInfo[i].levelMapPointIndex];

            // Centering shifts a group back by half its width. With the default offset (0.1, 0,
            // 0.1) and three friends at one point, centering is (0.1, 0, 0.1), so the slots land
            // at x and z of -0.1, 0 and 0.1 from the point plus placementOffset.
            Vector3 centering = new Vector3((totalBubbles - 1) / 2f * offset.x, offset.y, offset.z);
            friendInfo[i].transform.position = Singlet<LevelMap>.Instance.levelMapPoints[friendInfo[i].levelMapPointIndex].point.position + placementOffset + (usedBubbles * offset) - centering;

            Transform image = friendInfo[i].transform.GetChild(0).GetChild(1);
            Vector3 imagePos = image.localPosition;
            // The photo is nudged against the spread by a quarter of the slot's shift, clamped to
            // ±0.05; the three-friend example gives 0.025, 0 and -0.025.
            image.localPosition = new Vector3(Mathf.Clamp((usedBubbles * offset.x - centering.x) * -0.25f, -0.05f, 0.05f), imagePos.y, imagePos.z);

            usedBubbles += 1;
            bubbleCountUsed[friendInfo[i].levelMapPointIndex] = usedBubbles;

            // When the last bubble at a shared point is placed, one collider button is created at
            // that point and given every bubble there; its collider is sized from the bubble's
            // scale.
            if (totalBubbles > 1 && totalBubbles == usedBubbles)
            {
                GameObject button = new GameObject("bubbleButton");
                BoxCollider bc = button.AddComponent<BoxCollider>();
                UIFriendBubble fb = button.AddComponent<UIFriendBubble>();

                Vector3 size = friendInfo[i].transform.localScale * 0.2f;
                size.z *= 0.75f;
                bc.size = size;

                Transform[] group = GetFriendTransformByMapPointIndex(friendInfo[i].levelMapPointIndex);

                fb.bubbles = group;
                fb.buttonCollider = bc;
                fb.moveDistance = bc.size.x * 0.75f;
                fb.transitionDuration = 0.25f;

                button.transform.position = Singlet<LevelMap>.Instance.levelMapPoints[friendInfo[i].levelMapPointIndex].point.position + placementOffset;
                button.layer = Layers.UI;
            }
        }
    }

    void ShowBubbles()
    {
        for (int i = 0; i < friendInfo.Count; ++i)
        {
            friendInfo[i].transform.gameObject.SetActive(true);
        }
    }

    void HideProgressMap()
    {
        for (int i = 0; i < friendInfo.Count; ++i)
        {
            friendInfo[i].transform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the index of the first friend with the given id, or -1 if none matches.
    /// </summary>
    int GetFriendInfoIndex(string facebookId)
    {
        for (int i = 0; i < friendInfo.Count; ++i)
        {
            if (friendInfo[i].fbScore.userId == facebookId)
                return i;
        }

        return -1;
    }

    Transform[] GetFriendTransformByCompletedLevel(int level)
    {
        List<Transform> list = new List<Transform>();

        for (int i = 0; i < friendInfo.Count; ++i)
        {
            if (friendInfo[i].levelComplete == level)
            {
                list.Add(friendInfo[i].transform);
            }
        }
        return list.ToArray();
    }

    Transform[] GetFriendTransformByMapPointIndex(int index)
    {
        List<Transform> list = new List<Transform>();

        for (int i = 0; i < friendInfo.Count; ++i)
        {
            if (friendInfo[i].levelMapPointIndex == index)
            {
                list.Add(friendInfo[i].transform);
            }
        }

        return list.ToArray();
    }
}
