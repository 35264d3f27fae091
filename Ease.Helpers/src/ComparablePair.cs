/*
 * Holds two or three IComparable keys plus a Context value so instances sort lexicographically,
 * with Field1 first and later fields only breaking ties.
 */
using System;

namespace Ease.Helpers{
	public class Comparable2Fields<TContext, T1, T2> : IComparable<Comparable2Fields<TContext, T1, T2>>, IComparable
		where T1 : IComparable
		where T2 : IComparable
	{
		public T1 Field1;
		public T2 Field2;
		/// <summary>
		/// Carried with the keys but never read by CompareTo.
		/// </summary>
		public TContext Context;

		public int CompareTo(Comparable2Fields<TContext, T1, T2> other)
		{
			// Any instance ranks above null by returning 1.
			if (other == null)
				return 1;

			var ret = Field1.CompareTo(other.Field1);
			if (ret == 0)
				ret = Field2.CompareTo(other.Field2);

			return ret;
		}

		public int CompareTo(object obj)
		{
			// An object of any other type becomes null through as, so it also yields 1.
			return CompareTo(obj as Comparable2Fields<TContext, T1, T2>);
		}
	}

	public class Comparable3Fields<TContext, T1, T2, T3> : IComparable<Comparable3Fields<TContext, T1, T2, T3>>, IComparable
		where T1 : IComparable
		where T2 : IComparable
		where T3 : IComparable
	{
		public T1 Field1;
		public T2 Field2;
		public T3 Field3;
		public TContext Context;

		public int CompareTo(Comparable3Fields<TContext, T1, T2, T3> other)
		{
			if (other == null)
				return 1;

			var ret = Field1.CompareTo( other.Field1 );
			if (ret == 0)
				ret = Field2.CompareTo(other.Field2);
			// Reached only when Field1 and Field2 both tie, e.g. (1,"a",x) against (1,"a",y).
			if(ret == 0)
				ret = Field3.CompareTo( other.Field3 );
  
			return ret;
		}

		public int CompareTo(object obj)
		{
			return CompareTo(obj as Comparable3Fields<TContext, T1, T2, T3>);
		}
	}

}
