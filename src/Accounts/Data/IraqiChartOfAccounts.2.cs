/*
 * Maps a frequently used account option to a pair: the parent account number from
 * FrequentlyUsedOptionsParentNumbers, and a fixed Arabic account name.
 */
using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Accounts.Data;

public partial class IraqiChartOfAccounts<TAccount> : ChartOfAccounts<TAccount>
	where TAccount : Account, new()
{
	private (string, string) GetOption(string option)
	{
		// Keys are matched exactly and case-sensitively, so an option outside the five listed,
		// such as "capital", throws NotImplementedException.
		return option switch
		{
			"GivenDiscount" =>
			(
				FrequentlyUsedOptionsParentNumbers["GivenDiscount"],
				"الخصم الممنوح"
			),
			"ReceivedDiscount" => (
				FrequentlyUsedOptionsParentNumbers["ReceivedDiscount"],
				"الخصم المكتسب"
			),
			"Inventory" => (
				FrequentlyUsedOptionsParentNumbers["Inventory"],
				"مخزون البضاعة بغرض البيع"
			),
			"Revenue" => (
				FrequentlyUsedOptionsParentNumbers["Revenue"],
				"إيرادات المبيعات"
			),
			"Capital" => (
				FrequentlyUsedOptionsParentNumbers["Capital"],
				"رأس المال المدفوع"
			),
			_ => throw new NotImplementedException($"Option {option} is not implemented."),
		};
	}
}
