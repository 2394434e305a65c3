/*
 * Four buffer modes numbered 0 to 3; JBUF_PASS_THRU is zero, the unassigned value.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum J_BUF_MODE
	{
		JBUF_PASS_THRU,
		JBUF_SAVE_SOURCE,
		JBUF_CRANK_DEST,
		JBUF_SAVE_AND_PASS
	}
}
