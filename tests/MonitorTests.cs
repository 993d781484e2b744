using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MonitorTests {
	private readonly ITestOutputHelper o;
	public MonitorTests(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Dump() {
		Harness.Start("Server");
		o.WriteLine("--server"); foreach(string l in Engine.DescribeScreen()) o.WriteLine(l);
		Harness.Tap(new Vector2(240, 80));
		o.WriteLine("--closed"); foreach(string l in Engine.DescribeScreen()) o.WriteLine(l);
		Harness.Start("Client");
		o.WriteLine("--client"); foreach(string l in Engine.DescribeScreen()) o.WriteLine(l);
	}
}
