using System;

public partial class AAstra_Helper
{
	public AAstra_Helper()
	{
	}
}
