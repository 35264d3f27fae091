/*
 * Word categories in value ranges: EOF is -1, NIL, WS and SEP are below 16, and EN, NUM and SYM
 * are single bits.
 */
namespace Ease.Helpers
{
	public enum WordType
	{
		EOF = -1,
		NIL = 0,
		WS = 1,
		SEP = 2,

		EN = 16,
		NUM = 32,
		SYM = 64,

		/// <summary>
		/// All members from CN to x lie between 256 and 511, e.g. nz = 297.
		/// </summary>
		CN = 256,
		a = 257,

		c = 259,
		d = 260,
		e = 261,
		f = 262,

		h = 264,
		i = 265,

		j = 272,
		k = 273,
		m = 274,
		mq = 275,
		n = 288,
		nd = 289,
		nh = 290,
		nhf = 291,
		nhs = 292,
		ni = 293,
		nl = 294,
		ns = 295,
		nt = 296,
		nz = 297,

		o = 304,
		p = 305,
		q = 306,
		r = 307,
		u = 320,
		v = 321,
		vd = 322,
		vl = 323,
		vu = 324,

		x = 511,
	}
}
