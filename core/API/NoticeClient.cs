/*
 * Reads the portal's notices through ApiClient.Send, either one page of the list or one notice by
 * its number; either call answers null when the API refuses it.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Telsavex.Core.API.ApiModels;

namespace Telsavex.Core.API
{
    public class NoticeClient : ApiClient
    {
        public Task<ListResponse<Notice>?> FetchNotices(int page, int size) =>
            Send<ListResponse<Notice>>(HttpMethod.Get, $"api/notices?page={page}&size={size}");

        public Task<ObjectResponse<NoticeDetail>?> FetchNoticeDetail(int no) =>
            Send<ObjectResponse<NoticeDetail>>(HttpMethod.Get, $"api/notices/{no}");
    }
}
