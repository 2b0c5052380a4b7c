namespace torsaFen.IxvaRex
{
}
