using Telsavex.Core.API;

namespace Telsavex.Core.Tests;

[Collection("portal")]
public class ApiTests
{
    [Fact]
    public async Task Signing_in_lists_the_services_page_by_page_and_opens_one()
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var client = new ServiceClient();

        var first = (await client.FetchServices(1, 3))!;
        Assert.Equal(["vpn0001", "vpn0002", "vpn0003"], first.Data.Select(s => s.SubId));
        // Four services in pages of three give (4 + 3 - 1) / 3 = 2 pages, and the second page
        // holds only the fourth service.
        Assert.Equal(4, first.Pagination.TotalElements);
        Assert.Equal(2, first.Pagination.TotalPages);
        Assert.Equal(["vpn0004"], (await client.FetchServices(2, 3))!.Data.Select(s => s.SubId));

        var detail = (await client.GetServiceDetail("vpn0001"))!.Data!;
        Assert.Equal(("Dedi", "Normal", "203.0.113.11", "N"), (detail.SrvType, detail.PayType, detail.PubIp, detail.ServiceEndedYn));
    }

    [Fact]
    public async Task A_wrong_password_answers_null_for_the_login_screen_to_tell()
    {
        // The server's 401 reaches the caller as null, not as an exception.
        Assert.Null(await new AuthClient().SignIn("mainuser", "wrong"));
    }

    [Fact]
    public async Task Notices_list_newest_first_and_one_opens_with_its_content()
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var client = new NoticeClient();

        var list = (await client.FetchNotices(1, 2))!;
        // Notices come newest first, and three of them in pages of two make two pages.
        Assert.Equal([3, 2], list.Data.Select(n => n.No));
        Assert.Equal((3, 2), (list.Pagination.TotalElements, list.Pagination.TotalPages));

        var notice = (await client.FetchNoticeDetail(2))!.Data!;
        Assert.Equal("정기 점검 안내", notice.Title);
        Assert.Contains("<b>점검 시간</b>", notice.Content);
    }
}
