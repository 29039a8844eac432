/*
 * Selects which host operation MyHttpServer.WrapperFunc performs; controllers and Route pass one
 * with each string payload.
 */
namespace ObdeNix.ALPR.WebServer.Base
{
    public enum WRAPPER_MESSAGE_ENUM
    {
        RECOGNITION,
        MASTER_RESURRECTED,
        MASTER_SYNC_SETTING,
        GET_CAMERAS,
        GET_RECORD_DATAS,
        GET_DAY_RECORD_DATAS,
        GET_BOOKMARKS,
        SAVE_BOOKMARK,
        DELETE_BOOKMARK
    }
}
