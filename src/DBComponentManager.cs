/*
 * Keeps a list of ScriptableObject components stored as hidden sub-assets of a database asset.
 * Create builds the manager and attaches it to the database. AddComponent, RequestComponent and
 * the RemoveComponent overloads then edit the list of ComponentLink wrappers, and those wrappers
 * create and destroy the component instances. AddComponent never adds a second link for a type
 * already in the list. Each change marks the manager dirty through EditorTools.SetDirtySafe.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Менеджер управляющий компонентами в данных проекта
/// </summary>
public class DBComponentManager : ScriptableObject
{
    /// <summary>
    /// Сереализованные компоненты
    /// </summary>
    [SerializeField] private List<ComponentLink> _components = new List<ComponentLink>();

    /// <summary>
    /// Приватный конструктор
    /// </summary>
    private DBComponentManager()
    {
        
    }

    /// <summary>
    /// Создает объект дочернего актива
    /// </summary>
    /// <param name="_db"></param>
    /// <returns></returns>
    public static DBComponentManager Create(Database _db)
    {
        DBComponentManager _instance = CreateInstance<DBComponentManager>();
        _instance.name = "components";
        _instance.hideFlags = HideFlags.HideInHierarchy;
        EditorTools.AddObjectToAsset(_instance, _db);
        
        return _instance;
    }

    #region Управление компонентами

    public iComponent AddComponent(Type _type)
    {
        // A second request for a type already present only logs a warning and returns the existing
        // instance, so the caller still gets a usable component.
        ComponentLink _comp = _GetComponent(_type);
        if (_comp != null)
        {
            Debug.LogWarning("Component " + _comp.ComponentType.Name + " do already exist.");
            return (iComponent)_comp.Component;
        }

        // Before the link is stored, the link constructor has already created, named and attached
        // the instance and run its OnCreate.
        _comp = new ComponentLink(this, _type);
        _components.Add(_comp);

        EditorTools.SetDirtySafe(this);
        return (iComponent)_comp.Component;
    }

    public void RemoveComponent<TComp>() where TComp : iComponent
    {
        // Every overload ends in the ComponentLink version, which does nothing when the lookup
        // finds no link.
        RemoveComponent(_GetComponent<TComp>());
    }

    public void RemoveComponent(iComponent _component)
    {
        RemoveComponent(_GetComponent(_component));
    }

    public void RemoveComponent(ComponentLink _component)
    {
        if (_component == null)
            return;

        _component.Destroy();
        _components.Remove(_component);
        
        EditorTools.SetDirtySafe(this);
    }

    private ComponentLink _GetComponent(iComponent _component)
    {
        return _components.Find(t => (object)t.Component == (object)_component);
    }

    private ComponentLink _GetComponent(Type _componentType)
    {
        return _components.Find(t => t.ComponentType == _componentType);
    }

    private ComponentLink _GetComponent<TComp>() where TComp : iComponent
    {
        // Compares the instance's exact runtime type, so a subclass of TComp does not match.
        return _components.Find(t => t.Component.GetType() == typeof(TComp));
    }

    public void CheckSelector(List<ScriptableObject> _selected)
    {
        for (int _i = 0; _i < _selected.Count; _i++)
        {
            ScriptableObject _comp = _selected[_i];
            // An entry is dropped when it is null or is not one of this manager's components.
            // After RemoveAt the index steps back, so the element that moved into that slot is
            // checked as well. For example, with [A, X, B] and X foreign, i=1 removes X, and B is
            // then checked at i=1.
            ComponentLink _complink = _components.Find(t => t.Component == _comp);

            if (_complink == null || _comp == null)
                _selected.RemoveAt(_i--);
        }
    }
    
    #endregion

    /// <summary>
    /// Возвращает массив компонентов в базе
    /// </summary>
    /// <returns></returns>
    public List<iComponent> GetComponents()
    {
        List<iComponent> _list = new List<iComponent>();

        foreach (ComponentLink _component in _components)
        {
            _list.Add((iComponent)_component.Component);
        }

        return _list;
    }

    public TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
    {
        ComponentLink _comp = _GetComponent<TComp>();
        return _comp != null ? (TComp)_comp.Component : null;
    }

    /// <summary>
    /// Get-or-create: returns the stored component for the type, or adds a new one when none
    /// exists.
    /// </summary>
    public iComponent RequestComponent(Type _type)
    {
        ComponentLink _comp = _GetComponent(_type);
        if (_comp == null)
        {
            return AddComponent(_type);
        }
        return (iComponent)_comp.Component;
    }

    /// <summary>
    /// Обертка над ассетом
    /// </summary>
    [Serializable]
    public class ComponentLink
    {
        [SerializeField]
        private Type componentType;

        public ScriptableObject Component;

        public ComponentLink(ScriptableObject _owner, Type _componentType)
        {
            // OnCreate is called last, after the component has been named, marked dirty and
            // attached to the owner asset.
            ComponentType = _componentType;
            Component = CreateInstance(_componentType);
            Component.hideFlags = HideFlags.HideInHierarchy;

            iComponent _icomponent = (iComponent) Component;
            Component.name = _icomponent.NameShort();
            EditorTools.SetDirtySafe(Component);
            
            Debug.Log("Component " + _icomponent.NameFull() + " created.");

            EditorTools.AddObjectToAsset(Component, _owner);
            _icomponent.OnCreate();
        }

        /// <summary>
        /// Тип данных
        /// </summary>
        public Type ComponentType
        {
            get
            {
                // When the stored type is null, it is taken from the instance's runtime type and
                // cached in the field.
                if (componentType == null)
                {
                    componentType = Component.GetType();
                }

                return componentType;
            }
            set { componentType = value; }
        }

        public void Destroy()
        {
            Debug.Log("Component " + ((iComponent)Component).NameFull() + " destroyed.");
            // The second argument lets Unity destroy an object that belongs to an asset, as these
            // sub-assets do.
            DestroyImmediate(Component, true);
        }
    }
}
