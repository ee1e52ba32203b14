/// <summary>
/// Called for each NTree node it is given, along with that node's depth.
/// </summary>
public delegate void TreeVisitor<T>(NTree<T> node, int depth);
