/*
 * Plain data about one file: name, directory, full path, extension and length in a long.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class FileInfo
    {
        public string Name { get; set; }
        public string DirectoryName { get; set; }
        public string FullName { get; set; }
        public string Extension { get; set; }
        public long Length { get; set; }
    }
}
