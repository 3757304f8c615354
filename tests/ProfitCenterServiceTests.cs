/*
 * Builds a container with only in-memory storage and the profit center service, then walks one
 * three-level hierarchy through add, list, move and delete. GetWithDecendantsAsync returns the
 * center's own id followed by its descendants, so it shows the effect of each move and deletion.
 */
using InMemoryStorage;
using Microsoft.Extensions.DependencyInjection;
using ProjectLegolas.ProfitCenters.Dtos;
using ProjectLegolas.ProfitCenters.Services;

namespace ProjectLegolas.Tests;

public class ProfitCenterServiceTests
{
    [Fact]
    public async Task AddListUpdateAndDelete_WalkTheHierarchy()
    {
        var business = Guid.NewGuid();
        var service = new ServiceCollection()
            .AddInMemoryStorage()
            .AddSingleton<IProfitCenterService, ProfitCenterService>()
            .BuildServiceProvider()
            .GetRequiredService<IProfitCenterService>();
        var top = await service.AddAsync(new AddProfitCenterRequest { BusinessId = business, Name = "Top" });
        var child = await service.AddAsync(new AddProfitCenterRequest { BusinessId = business, Name = "Child", ParentId = top.Id });
        var grandchild = await service.AddAsync(new AddProfitCenterRequest { BusinessId = business, Name = "Grandchild", ParentId = child.Id });

        Assert.Equal([top.Id, child.Id, grandchild.Id], await service.GetWithDecendantsAsync(top.Id));
        Assert.Equal([child.Id, grandchild.Id], await service.GetWithDecendantsAsync(child.Id));
        // Listing by parent returns only direct children, so the grandchild is left out.
        Assert.Equal([child], await service.GetAsync(new GetProfitCentersQuery { BusinessId = business, ParentId = top.Id }));

        // Moving the grandchild under top takes it out of child's descendants and lists it beside
        // child, grandchild first.
        var moved = await service.UpdateAsync(new UpdateProfitCenterRequest { Id = grandchild.Id, Name = "Moved", ParentId = top.Id });
        Assert.Equal(("Moved", top.Id), (moved.Name, moved.ParentId));
        // This query gives a parent without a business id.
        Assert.Equal([grandchild, child], await service.GetAsync(new GetProfitCentersQuery { ParentId = top.Id }));
        Assert.Equal([child.Id], await service.GetWithDecendantsAsync(child.Id));

        // After deletion, top's descendants drop to itself and child.
        await service.DeleteAsync(grandchild.Id);
        Assert.Equal([top.Id, child.Id], await service.GetWithDecendantsAsync(top.Id));
    }
}
