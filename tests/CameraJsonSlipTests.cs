using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class JsonSlipTests
{
	[Fact]
	public void EmptyListsAndObjectsAndWindowsLineEndingsParse()
	{
		Hashtable h = JSON.parse("{ list: [], empty: {}, n: 2 }");
		Assert.Empty(JSON.unpack_numlist(h, "list", null, true));
		Assert.Empty((Hashtable)h["empty"]);
		Assert.Equal(2f, h["n"]);

		h = JSON.parse("{\r\n\tname: Bob,\r\n\tready: true\r\n}");
		Assert.Equal("Bob", JSON.unpack_string(h, "name", "", true));
		Assert.True(JSON.unpack_bool(h, "ready", false, true));
	}
}
