/*
 * Extends the neverending branch data for the Strawberry world with its current environment data.
 */
using DALTETEC.Neverending;
using TorroVex;

public class StrawberryBranchData : NeverendingBranchData<StrawberryWorld, StrawberryEnv, StrawberryBlockData>
{
	public StrawberryEnvData currentEnvData;
}
