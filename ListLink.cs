using System;
using UnityEngine;
using System.Collections;

// A simple doubly linked list

public class ChainNode
{
    public ChainNode Previous;
    public ChainNode Next;

    public ChainNode()
    {
        Previous = Next = null;
    }

    /// <summary>
    /// This node's old links are overwritten, not unlinked, so it should be detached first.
    /// g.Next's back link is fixed before g.Next is replaced.
    /// </summary>
    public void InsertAfter(ChainNode g)
    {
        if (g.Next != null)
            g.Next.Previous = this;
        Next = g.Next;
        Previous = g;
        g.Next = this;
    }

    /// <summary>
    /// Walks from g to the end, so g may be any node of the chain.
    /// </summary>
    public void AttachToTail(ChainNode g)
    {
        while (g.Next != null)
            g = g.Next;
        g.Next = this;
        Previous = g;
        Next = null;
    }

    /// <summary>
    /// Changes no list's head; ModList.InsertBefore does that.
    /// </summary>
    public void InsertBefore(ChainNode g)
    {
        if (g.Previous != null)
            g.Previous.Next = this;
        Next = g;
        Previous = g.Previous;
        g.Previous = this;
    }

    /// <summary>
    /// Bridges the neighbours around this node. A lone node just stays unlinked.
    /// </summary>
    public void Unlink()
    {
        if (Previous != null)
            Previous.Next = Next;
        if (Next != null)
            Next.Previous = Previous;
        Previous = null;
        Next = null;
    }

    // Kills all links going forward after this node.  Keeps backwards links.
    public void ClearNext()
    {
        ChainNode k = Next;
        while (k != null)
        {
            ChainNode h = k.Next;
            k.Next = null;
            k = h;
        }
    }

    // Clears whole list.
    public void ClearChain()
    {
        ChainNode g = this;
        while (g.Previous != null)
            g = g.Previous;
        g.ClearNext();
        Next = null;
    }

    // Search for end of list.
    public ChainNode FindLast()
    {
        ChainNode g = this;
        while (g.Next != null)
            g = g.Next;
        return g;
    }
};



//================================================
// Here's a doubly linked-list class 
//================================================

public class ModList : IEnumerable
{
    public ChainNode First;          // Head of the list
    public int NodeCount;          // Number of elements

    /// <summary>
    /// Both lists share the same nodes but keep separate counts.
    /// </summary>
    public ModList(ModList b)
    {
        NodeCount = b.NodeCount;
        First = b.First;
    }

    public ModList()
    {
        NodeCount = 0;
        First = null;
    }

    /// <summary>
    /// The setter changes only the counter, never the nodes.
    /// </summary>
    public int Count { get { return NodeCount; } set { NodeCount = value; } }

    /// <summary>
    /// Foreach order is from First along Next links.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return new NodeListEnumerator(this);
    }

    // Append TO END
    public void Add(ChainNode g)
    {
        if (First == null)
            First = g;
        else
            g.AttachToTail(First);
        NodeCount++;
    }

    // Prepend to start
    public void AddFirst(ChainNode g)
    {
        if (First != null)
            First.Previous = g;
        g.Next = First;
        First = g;
        NodeCount++;
    }

    public void InsertAfter(ChainNode a, ChainNode b)
    {
        // Inserting after a node never moves the head.
        a.InsertAfter(b);
        NodeCount++;
    }

    public void InsertBefore(ChainNode a, ChainNode b)
    {
        a.InsertBefore(b);
        // Inserting before the head makes the new node the head.
        if (b == First)
            First = a;
        NodeCount++;
    }

    // Remove element from list and do appropriate tidy up
    public void Remove(ChainNode g)
    {
        // The head is advanced before Unlink, which clears g.Next. g must belong to this list, or
        // the count drifts.
        if (g == First)
            First = First.Next;
        g.Unlink();
        NodeCount--;
    }

    public void RemoveAt(int x)
    {
        // An out-of-range index logs a warning and removes nothing.
        ChainNode g = GetAt(x);
        if (g != null)
            Remove(g);
    }

    // Get element pointer from index.
    public ChainNode GetAt(int x)
    {
        int i = 0;
        foreach (ChainNode g in this)
        {
            if (i++ == x)
                return g;
        }
        // Also reached for negative indexes.
        Debug.LogWarning("ElementIndex #" + x + " is incorrect (Max Index = #" + NodeCount + ")");


        return null;
    }

    // Get element index from pointer.
    public int IndexOf(ChainNode g)
    {
        // Null returns -1 silently; a missing node logs a warning.
        if (g == null) return -1;

        int ci = 0;

        foreach (ChainNode a in this)
        {
            if (a == g) return ci;
            ci++;
        }
        Debug.LogWarning("Element isn't in this list!");
        return -1;
    }

    // Retrieve the end of the list
    public ChainNode GetLast()
    {
        if (First == null) return null;

        ChainNode g = First;
        while (g.Next != null) g = g.Next;
        return g;
    }

    // Clear all of the elements
    public void Clear()
    {
        if (First != null)
        {
            First.ClearChain();
            First = null;
        }
        NodeCount = 0;
    }

    // Puts the elements of the passed list in front of this list's elements; the passed list is left empty.
    public void Append(ModList a)
    {
        if (a.First != null)           // Is there a list to merge?
        {
            if (First != null)         // Is there a list to merge to?
            {
                ChainNode b = a.First;        // Find the end of the list to merge
                while (b.Next != null) b = b.Next;
                b.Next = First;
                First.Previous = b;
            }

            // The count grows only when a has nodes.
            NodeCount += a.NodeCount;

            First = a.First;

            // a is emptied so the two lists never share nodes.
            a.NodeCount = 0; a.First = null;
        }
    }
};

public class NodeListEnumerator : IEnumerator
{
    public readonly ModList List;
    public ChainNode Current;
    public ChainNode Next;
    /// <summary>
    /// -1 means MoveNext has not run yet.
    /// </summary>
    public int Index = -1;

    public NodeListEnumerator(ModList a)
    {
        List = a;
    }

    object IEnumerator.Current { get { return Current; } }

    public bool MoveNext()
    {
        if (Index < 0)
        {
            Current = List.First;
            // The successor is read before the caller sees Current, so removing Current during
            // foreach still continues to its old successor.
            Next = Current == null ? null : Current.Next;
        }
        else
        {
            Current = Next;
            Next = Current == null ? null : Current.Next;
        }
        Index++;
        return Current != null;
    }

    public void Reset()
    {
        Index = -1;
        Current = null;
    }

};

//-------------------------------------------
// A singly-linked list link - fine for
// constructing stacks and filo containers.
//-------------------------------------------

public class ActionContext
{
    public ActionContext Next;
    public object Value;

    /// <summary>
    /// Pushes onto the stack held in r. Starting from null, pushing a and then b leaves r.Value as
    /// b and r.Next.Value as a.
    /// </summary>
    public ActionContext(ref ActionContext r, object g)
    {
        Next = r;
        r = this;
        Value = g;
    }

    /// <summary>
    /// Unchains every node after this one; this node and all Values stay as they are.
    /// </summary>
    public void ReleaseAll()
    {
        while (Next != null)
        {
            ActionContext r = Next.Next;
            Next.Next = null;
            Next = r;
        }
    }
}
