using UnityEngine;

/// <summary>
/// No defaults here. Every amount is 0 until set in the Road, Rail or Air manager asset.
/// </summary>
[CreateAssetMenu( fileName = "Manager", menuName = "Manager" )]
public class ManagerData : ScriptableObject
{
	public int OfficePrice;		// price to buy the (respective) manager office
	public int InitialPrice;	// initial fee for a newly hired manager
	public int Salary;			// monthly salary for a manager
	public int FullRepairSalary;// additional cost to repair a vehicle fully
}
