/// <summary>
/// Verbosity levels running from Critical at zero to Low at three.
/// </summary>
public enum TVerbosity : int {
		
	Critical,
	Important,
	Normal,
	Low,
		
}
