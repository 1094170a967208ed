/*
 * Loads every filter list the filter service offers from the shipped test data and checks that
 * each is filled, with non-empty items and values, plus one known entry each for fire rating and
 * wall-height pressure.
 */
using System.Linq;
using Obvivel.Gui.Services;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class FilterServiceTests
	{
		public FilterServiceTests()
		{
			GuiData.Init();
		}

		[Fact]
		public void EveryFilterListLoadsFromTheShippedData()
		{
			var service = new FilterService();

			// Rank 0 is part of the match, so the entry must carry that rank as well.
			Assert.Contains(service.GetFireRating(), f => f.FRL == "-/60/60" && f.Values.Contains("-/60/60") && f.Rank == 0);
			Assert.Contains(service.GetWallHeightCeilingPressure(), p => p.Item == "0.25kPa" && p.Value == "0.25kPa");
			foreach (var list in new[] { service.GetMasonaryType(), service.GetColumnType(), service.GetFixingType(), service.GetEdgeProfile(), service.GetBcaBuildingClass(), service.GetStudWidth(), service.GetFramingConfiguration(), service.GetFlooringType() })
			{
				Assert.NotEmpty(list);
				Assert.All(list, item => Assert.False(string.IsNullOrEmpty(item.Item) || string.IsNullOrEmpty(item.Value)));
			}
		}
	}
}
