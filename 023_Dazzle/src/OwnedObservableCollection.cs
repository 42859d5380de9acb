namespace Dazzle{using System.Collections.Generic;



/// <summary>
/// An Observable Collection associated with an owner object - Used to update individual collection items
/// </summary>
/// <typeparam name="T">owner class</typeparam>
/// <typeparam name="S">propertyObserved</typeparam>
public class OwnedObservableCollection<T, S> : SmartObservableCollection<S>, IOwned<T>
{
    /// <summary>
    /// Get access to the owner of the collection
    /// </summary>
    public T Owner { get; private set; }

    /// <summary>
    /// creates an empty collection
    /// </summary>
    /// <param name="owner">owner object</param>
    public OwnedObservableCollection(T owner)
    {
        // Owner is set only by a constructor and has no public setter, so it stays fixed for the
        // life of the collection.
        this.Owner = owner;
    }

    /// <summary>
    /// creates a collection from List
    /// </summary>
    /// <param name="owner">owner object</param>
    /// <param name="list">list of items to add to the collection</param>
    public OwnedObservableCollection(T owner, List<S> list) : base(list)
    {
        // The list is passed to the base collection before Owner is assigned, so Owner is still
        // unset while the base constructor runs.
        this.Owner = owner;
    }


    /// <summary>
    /// creates a collection from an IEnumerable
    /// </summary>
    /// <param name="owner">owner object</param>
    /// <param name="items">list of items to add to the collection</param>
    public OwnedObservableCollection(T owner, IEnumerable<S> items) : base(items)
    {
        // Same as the list constructor, but any enumerable is accepted; Owner is again set after
        // the base constructor runs.
        this.Owner = owner;
    }
}}
