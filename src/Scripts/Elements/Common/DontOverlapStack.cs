/*
 * Keeps an ordered list of references whose front item is Current. Setting Current, MoveFirst and
 * MoveLast remove any existing copy before reinserting, so none of them adds a second copy. Next
 * and Prev rotate the list by one step in either direction.
 */
using UnityEngine;
using System.Collections.Generic;

//
// 중복되지 않도록 갯수는 늘어나지 않는다
//
public class DontOverlapStack<T> where T : class
{
	List<T> data = new List<T>();
	
	public T Current
	{
		get 
		{
			if(data.Count == 0) return null;
			return data[0];
		}
		
		set
		{
			int idx = IndexOf(value);
			if(idx > -1) 
			{
				data.RemoveAt(idx);
			}
			
			data.Insert(0, value);
			Log();
		}
	}
	
	public bool Next()
	{
		if(data.Count > 1)
		{
			// For example, [A,B,C] becomes [B,C,A], and Prev turns it back.
			T current = data[0];
			data.Remove(current);
			data.Add(current);			
			return true;
		}
		return false;
	}
	
	public bool Prev()
	{
		if(data.Count > 1)
		{
			T current = data[data.Count-1];
			data.Remove(current);
			data.Insert(0, current);			
			return true;
		}
		return false;
	}
	
	public bool RemoveCurrent()
	{
		return data.Remove(Current);
	}
	
	public void MoveFirst(T target)
	{
		int idx = IndexOf(target);
		if(idx > -1)
		{
			data.RemoveAt(idx);
		}
		data.Insert(0, target);
	}
	
	public void MoveLast(T target)
	{
		int idx = IndexOf(target);
		if(idx > -1)
		{
			data.RemoveAt(idx);
		}
		data.Add(target);		
	}
	
	public List<T> GetData()
	{
		return data;
	}
	
	void Log()
	{
	}
	
	int IndexOf(T target)
	{
		for(int i = 0; i < data.Count; i++)
		{
			// With only the class constraint, == compares references, so distinct objects with
			// equal values are kept as separate entries.
			if(data[i] == target)
			{
				return i;
			}
		}		
		return -1;
	}
}
