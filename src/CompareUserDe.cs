/*
 * Orders ProgramNode items by user count, largest first, reading an empty count string as zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ProgramNode のユーザー数で比較する場合の降順用のComparerを実装
/// </summary>
public class CompareUserDe : IComparer<ProgramNode>
{
    // ProgramNode のユーザー数同士で比較する
    public virtual int Compare(ProgramNode x, ProgramNode y){
    		int ix, iy;
    		if(x.UserNum=="")
    			ix=0;
    		else
    			ix=Convert.ToInt32(x.UserNum);
    		if(y.UserNum=="")
    			iy=0;
    		else
    			iy=Convert.ToInt32(y.UserNum);
    		// With x at 3 and y at 10, passing iy before ix gives a positive result, so 3 sorts
    		// after 10.
    		return (new CaseInsensitiveComparer()).Compare(iy,ix);	// 不等号の向きが逆→反対向きにしないと思ったと昇順降順が反対になるので。
    }
}
