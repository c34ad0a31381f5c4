/*
 * Loads every MatchElement prefab from the "elements/" resources folder into Pool, and copies
 * those flagged IsGameplayBrick into GameplayPool. AllockBrick then clones a prefab by its
 * InternalId into the current level, so Initialize must run first for any lookup to succeed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Elements
{
    public readonly List<MatchElement> Pool = new List<MatchElement>();
    public readonly List<MatchElement> GameplayPool = new List<MatchElement>();

    public Elements()
    {
    }

    public void Initialize()
    {
        var objects = Resources.LoadAll("elements/");
        // When nothing loads, both pools keep their earlier contents because the clears below are
        // skipped.
        if (objects == null || objects.Length == 0)
        {
            return;
        }

        // Очищаем пулы перед загрузкой
        Pool.Clear();
        GameplayPool.Clear();

        foreach (var obj in objects.OfType<GameObject>())
        {
            var element = obj.GetComponent<MatchElement>();
            Pool.Add(element);

            if (element.IsGameplayBrick)
            {
                GameplayPool.Add(element);
            }
        }
    }

    public MatchElement AllockBrick(int internalId)
    {
        // Find takes the first prefab with this id, so duplicate ids resolve to whichever loaded
        // first; an unknown id yields null rather than a clone.
        var findElm = Pool.Find(elm => elm.InternalId == internalId);
        if (findElm == null)
        {
            return null;
        }

        var matchElement = Object.Instantiate(findElm.gameObject).GetComponent<MatchElement>();
        matchElement.transform.eulerAngles = Vector3.zero;
        matchElement.transform.localScale = Vector3.one;
        matchElement.enabled = true;
        matchElement.IsVisible = true;

        matchElement.transform.SetParent(SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.transform);

        return matchElement;
    }
}
