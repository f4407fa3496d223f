namespace ZalvaNex.Controls
{
    /// <summary>
    /// 上传状态
    /// </summary>
    public enum UploadState
    {
        /// <summary>
        /// 默认状态
        /// </summary>
        Waiting,
        /// <summary>
        /// 文件上传中
        /// </summary>
        Uploading,
        /// <summary>
        /// 文件上传完成
        /// </summary>
        Uploaded,
        /// <summary>
        /// 上传失败
        /// </summary>
        Fail
    }
}
