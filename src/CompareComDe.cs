/*
 * Orders ProgramNode items by comment count, largest first, reading an empty count string as zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ProgramNode のコメントの数で比較する場合は降順用のComparerを実装
/// </summary>
public class CompareComDe : IComparer<ProgramNode>
{
   // ProgramNode のコメント数同士で比較する
   public virtual int Compare(ProgramNode x, ProgramNode y){
   	int ix, iy;
		if(x.CommentNum=="")
			ix=0;
		else
			ix=Convert.ToInt32(x.CommentNum);
		if(y.CommentNum=="")
			iy=0;
		else
			iy=Convert.ToInt32(y.CommentNum);
		// Comparing iy to ix, not ix to iy, reverses the order.
		return (new CaseInsensitiveComparer()).Compare(iy,ix);
	}
}
