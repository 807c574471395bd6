/*
 * Chooses interface objects as UI targets, stored as scene paths of object names so they can be
 * serialized. The Data getter resolves the paths to GameObjects lazily and caches the result. The
 * setter writes the paths back from a list of objects. The cache is dropped when the active scene
 * changes and when the component is disabled, so the paths are resolved again on next use. Because
 * of ExecuteInEditMode, this caching also runs in the editor.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;
using UnityEngine.SceneManagement;


[ExecuteInEditMode]
public class TutorialActionSetUITarget : TutorialAction
{
    public const string Name = "Targets/UISelect";

    public const string Description =
        @"Указывает элемент интерфейса в качетсве цели.";

    private bool isInitialized;

    /// <summary>
    /// Each path is the scene name followed by the object names from the scene root down, separated
    /// by '/'.
    /// </summary>
    [SerializeField]
    private string[] objectPath = new string[1];
    /// <summary>
    /// Cache of resolved objects. It is valid only while isInitialized is true.
    /// </summary>
    private List<GameObject> data = new List<GameObject>();

    public List<GameObject> Data
    {
        get
        {
            if (!isInitialized)
            {
                data.Clear();
                foreach (string path in objectPath)
                {
                    // Unresolved paths add null entries, so Data keeps one entry per path in the
                    // same order.
                    data.Add(FindObjectAtPath(path));
                }
                isInitialized = true;
            }
            return data;
        }
        set
        {
            data = value;
            objectPath = new string[data.Count];
            // A null object is stored as an empty path, keeping positions aligned with the list.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                objectPath[i] = data[i] != null ? GetPath(data[i].transform) : string.Empty;
            }
        }
    }

    public void UpdateSerialization()
    {
        // Assigning the cached list back through the setter rebuilds objectPath from the current
        // objects.
        Data = data;
    }

    private static string GetPath(Transform _current)
    {
        if (_current.parent == null)
        {
            return _current.gameObject.scene.name + "/" + _current.name;
        }
        // Recursion up the hierarchy. For example, Button under Canvas in scene Main gives
        // "Main/Canvas/Button".
        return GetPath(_current.parent) + "/" + _current.name;
    }

    private static GameObject FindObjectAtPath(string _path)
    {
        if (_path == null)
        {
            return null;
        }

        string[] names = _path.Split('/');
        if (names.Length == 0)
        {
            return null;
        }

        Scene requestedScene = SceneManager.GetSceneByName(names[0]);

        // When the first part names a loaded scene, the search starts in that scene at the second
        // part.
        if (requestedScene.isLoaded)
        {
            return GetObjectAtPath(requestedScene.GetRootGameObjects(), names, 1);
        }

        // Otherwise the whole path is read as an object path with no scene prefix. Every loaded
        // scene is tried, from the last index down, and the first match wins.
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!scene.isLoaded)
            {
                continue;
            }

            GameObject result = GetObjectAtPath(scene.GetRootGameObjects(), names, 0);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    private static GameObject GetObjectAtPath(GameObject[] _objectList, string[] _pathParts, int _depth)
    {
        string partName = _pathParts[_depth];
        bool isLast = _depth >= _pathParts.Length - 1;

        for (int i = 0; i < _objectList.Length; i++)
        {
            GameObject root = _objectList[i];
            // Only the first root with a matching name is followed. If the rest of the path fails
            // under it, later siblings with the same name are not tried.
            if (root.name != partName)
            {
                continue;
            }

            if (isLast)
            {
                return root;
            }

            Transform current = root.transform;
            GameObject[] children = new GameObject[current.childCount];
            for (int j = current.childCount - 1; j >= 0; j--)
            {
                children[j] = current.GetChild(j).gameObject;
            }

            return GetObjectAtPath(children, _pathParts, _depth + 1);
        }

        return null;
    }

    protected override void Begin()
    {
        Owner.UITargets.Clear();

        // Any null entries for unresolved paths are added to the UI targets as they are.
        Owner.UITargets.AddRange(Data);

        GameCamera.UpdateRestrictions();
        Complete();
    }

    #region Переинициализация

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += ClearData;
    }

    private void ClearData(Scene _arg0, Scene _scene)
    {
        // Resetting the flag makes the next Data read resolve the paths against the new scene.
        data.Clear();
        isInitialized = false;
    }

    private void OnDisable()
    {
        SceneManager.activeSceneChanged -= ClearData;
        data.Clear();
        isInitialized = false;
    }
    #endregion
}
