using System;

public static partial class Program {
	static int Intro(Func<string, string, string> option) {
		return 0;
	}
}
