/*
 * Stores a history of objects with a cursor at the current entry. Undo and Redo move the cursor
 * and return the entry it lands on, and Add drops any entries after the cursor before appending.
 */
using System.Collections;

public class UndoRedoBuffer
{
	private int _idx = -1;

	protected ArrayList _buffer = new ArrayList();

	public bool CanUndo
	{
		get
		{
			return this._Idx > 0;
		}
	}

	public bool CanRedo
	{
		get
		{
			return this._Idx < this._LastIndex;
		}
	}

	public int Count
	{
		get
		{
			return this._buffer.Count;
		}
	}

	protected int _LastIndex
	{
		get
		{
			return this.Count - 1;
		}
	}

	protected int _Idx
	{
		get
		{
			return this._idx;
		}
		set
		{
			this._idx = value;
		}
	}

	public object Undo()
	{
		// Requires CanUndo. The cursor moves before the read, so at index 0 this would read index
		// -1.
		this._Idx--;
		return this._buffer[this._Idx];
	}

	public object Redo()
	{
		this._Idx++;
		return this._buffer[this._Idx];
	}

	public void Clear()
	{
		this._buffer.Clear();
		this._Idx = -1;
	}

	public void Add(object data)
	{
		while (this._Idx < this._LastIndex)
		{
			this._buffer.RemoveAt(this._Idx + 1);
		}
		this._buffer.Add(data);
		this._Idx = this._Idx + 1;
	}
}
