/*
 * Checks that ModList keeps its links, count, first and last in order through adds, inserts and
 * removals, including nodes linked through ChainNode's own methods.
 */
using System.Collections.Generic;

namespace Game.Tests
{
	using Xunit;

	public class FoundationTests
	{
		[Fact]
		public void ModListKeepsOrderThroughInsertAndRemove()
		{
			ModList list = new ModList();
			ChainNode a = new ChainNode(), b = new ChainNode(), c = new ChainNode();
			list.Add(a);
			list.Add(c);
			list.InsertBefore(b, c);
			Assert.Equal(3, list.Count);
			Assert.Equal(new[] { a, b, c }, Items(list));
			list.Remove(b);
			Assert.Equal(new[] { a, c }, Items(list));
			Assert.Same(c, a.Next);
			Assert.Same(a, c.Previous);
			list.RemoveAt(0);
			Assert.Same(c, list.First);
			Assert.Equal(1, list.Count);
			ChainNode d = new ChainNode(), e = new ChainNode();
			d.AttachToTail(c);
			e.InsertAfter(c);
			// AttachToTail puts d at the end and InsertAfter puts e right after c, giving c, e, d.
			Assert.Equal(new ChainNode[] { c, e, d }, Items(list));
			Assert.Same(d, list.GetLast());
			e.Unlink();
			Assert.Same(d, c.Next);
			Assert.Null(e.Next);
		}

		static List<ChainNode> Items(ModList list)
		{
			List<ChainNode> items = new List<ChainNode>();
			foreach (ChainNode n in list)
				items.Add(n);
			return items;
		}
	}
}
