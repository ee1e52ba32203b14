/*
 * Mutable result holders. A coroutine receives one of these objects and writes its outcome to
 * data, and the caller reads it after the iterator finishes, because iterator methods cannot take
 * ref or out parameters. Each subclass fixes the value type and sets a starting value, except that
 * CoroutineByteArray's parameterless constructor leaves data null.
 */
using System.Collections.Generic;

public abstract class CoroutineData<T>
{
    public T data;

    /// <summary>
    /// Sealed so that every subclass prints its value the same way; null data gives an empty string
    /// instead of throwing.
    /// </summary>
    public sealed override string ToString() { return data == null ? string.Empty : data.ToString(); }
}

public class CoroutineBool : CoroutineData<bool>
{
    public CoroutineBool() { data = false; }
}

public class CoroutineInt : CoroutineData<int>
{
    public CoroutineInt() { data = 0; }
}

public class CoroutineFloat : CoroutineData<float>
{
    public CoroutineFloat() { data = 0; }
}

public class CoroutineString : CoroutineData<string>
{
    public CoroutineString() { data = null; }
}

public class CoroutineCommResult : CoroutineData<COMM_RESULT>
{
    public byte errorByte;
    public CoroutineCommResult() { data = COMM_RESULT.UNKNOWN; }
}

public class CoroutinePingList : CoroutineData<List<PingInfo>>
{
    public CoroutinePingList() { data = new List<PingInfo>(); }
}

public class CoroutineByteArray : CoroutineData<byte[]>
{
    public CoroutineByteArray() { }
    public CoroutineByteArray(int count) { data = new byte[count]; }
    public CoroutineByteArray(byte[] data) { this.data = data; }
}

public class CoroutineIntArray : CoroutineData<int[]>
{
    public CoroutineIntArray(int count) { data = new int[count]; }
    public CoroutineIntArray(int[] data) { this.data = data; }
}

public class CoroutineStringArray : CoroutineData<string[]>
{
    public CoroutineStringArray() { data = null; }
}
