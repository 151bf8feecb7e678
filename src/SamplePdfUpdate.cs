using MySqlClient;
using System;
using System.Data;
using System.IO;
using xEngine.Framework;
using xLab.Common;
using xLab.Enums;
using xLab.Types;

namespace MigrateToxLab20
{
    public class UpdateSamplePdf
    {
        public byte[] Data_ { get; set; }
        /// <summary>
        /// Two passes: rewrite existing samplepdf rows to stable paths, then rebuild PDFs from
        /// samplereports.
        /// </summary>
        public void SamplePdfUpdate()
        {
            DataTable dt = new DataTable();
            /*
            * Upgrade existing Sample PDFs. need it to happen here "UpdateSamplePdfs" before the file path changes to incorporate the Analyte_group pdf logic.
            */
            using (MySqlClientProxy mcp = new MySqlClientProxy())
            {
                string qry = @"
Select 
    `idx`, `sid`, `file`
FROM
    `samplepdf`
Where
    `sid` IS NOT NULL";
                dt = mcp.DtQuery(qry);

                foreach (DataRow dr in dt.Rows)
                {
                    qry = String.Format(@"
SELECT
    `s_accno`
FROM
    `samples`
WHERE
    `s_id` = {0}
", dr.ToInt("sid",true));

                   string accno = mcp.GetScalarString(qry);
                    // Create the path that the file should be stored in
                    string stablePath = SamplePdfModel.AttachmentFullPath(dr.ToDbString("file"), accno);

                    var newPdf = new SamplePdfDto
                    {
                        key = accno,
                        file = stablePath,
                        exclude = false,
                        idx = dr.ToInt("idx",true)
                    };

                    qry = String.Format(@"
SELECT
    `data_`
FROM
    `samplepdf`
WHERE
    `idx` = {0}
", dr.ToInt("idx",true));

                    // The idx came from the first query. If the row is gone, Rows[0] throws and
                    // the whole run stops.
                    DataTable dtData = mcp.DtQuery(qry);


                    var sourceBytes = (byte[])dtData.Rows[0]["Data_"];
                    int byteCount = sourceBytes.Length;
                    Data_ = new byte[byteCount];
                    // The stream wraps the copy held in Data_, so Data_ ends up holding the last
                    // PDF processed.
                    Buffer.BlockCopy(sourceBytes, 0, Data_, 0, byteCount);
                    newPdf.stream = new MemoryStream(Data_);
                    SamplePdfModel.ToPdf(newPdf);

                    qry = @"
UPDATE 
    samplepdf
SET
    `key` = @Key,
    `file` = @File,
    `exclude` = @Exclude
WHERE
    `idx` = @IDX
";
                    mcp.ClearParameters();
                    mcp.SetAndAdd("@Key", newPdf.key, mcp);
                    mcp.SetAndAdd("@File", newPdf.file, mcp);
                    mcp.SetAndAdd("@Exclude", newPdf.exclude, mcp);
                    mcp.SetAndAdd("@IDX", newPdf.idx, mcp);

                    // The attachment is pushed only when the row update succeeded. The stream is
                    // rewound so the push starts at the first byte whatever position ToPdf left.
                    if (mcp.Update(qry))
                    {
                        // store it off..
                        newPdf.stream.Seek(0, SeekOrigin.Begin);
                        mcp.PushAttachment(newPdf.file, newPdf.stream);
                    }
                }

                //
                //  Portions of the samplereports are replicated into the samplepdf because
                //  larger data sets are wanted. Therfore, we make use of the report blog to push off to the samplepdf
                //  Next... if we find that the samplepdf table does not have the file, we push that off within the SampleProfileModel
                //
                //  SO.. here we check that all samplepdf tables get an accepted pdf file
                //
                string attachmentPath = Path.Combine("\\ProgramData","TorsaLor", "lfs", "wppr");

                // GROUP BY gives one row per accession number, so each accno yields one PDF.
                qry = @"
SELECT
    * 
FROM samplereports 
GROUP BY accno 
ORDER BY accno;";
                DataTable dsRpt = mcp.DtQuery(qry);

                foreach (DataRow dr in dsRpt.Rows)
                {
                    string accNo = dr.ToDbString("accno");

                    string fileName = accNo + ".pdf";
                    string fullPath = Path.Combine(UniformFileNameHash.StablePathFrom(attachmentPath, accNo), fileName);
                    // The stored path always uses '/' separators, whatever Path.Combine produced.
                    fullPath = fullPath.Replace('\\', '/');

                    var newPdf = new SamplePdfDto
                    {
                        key = accNo,
                        file = fullPath,
                        exclude = false
                    };

                    // A null report would fail this cast to byte[].
                    int byteCount = ((byte[])dr["report"]).Length;
                    Data_ = new byte[byteCount];
                    Buffer.BlockCopy(((byte[])dr["report"]), 0, Data_, 0, byteCount);
                    newPdf.stream = new MemoryStream(Data_);
                    SamplePdfModel.ToPdf(newPdf);
                    SamplePdfModel.InsertOrUpdate(newPdf);
                }
            }
        }
    }
}
