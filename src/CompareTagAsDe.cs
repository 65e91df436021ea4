using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ProgramNode のタグの名前で比較する場合は昇順用のComparerを実装
/// </summary>
public class CompareTagAs : IComparer<ProgramNode>
{
   // ProgramNode のタグ同士で比較する
   public virtual int Compare(ProgramNode x, ProgramNode y){
			return (new CaseInsensitiveComparer()).Compare(x.tag,y.tag);
	}
}

/// <summary>
/// ProgramNode のタグの名前で比較する場合は降順用のComparerを実装
/// </summary>
public class CompareTagDe : IComparer<ProgramNode>
{
   // ProgramNode のタグ同士で比較する
   public virtual int Compare(ProgramNode x, ProgramNode y){
			return (new CaseInsensitiveComparer()).Compare(y.tag,x.tag);
	}
}
