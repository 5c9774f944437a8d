/*
 * Tests RosterImport. Parse turns delimited roster text into classes of students plus warnings,
 * and Xlsx pulls that text out of a spreadsheet file. The xlsx test builds a minimal workbook by
 * hand inside a zip. This lets each lookup step, from the sheet list through its relationship to
 * the shared strings, fail visibly if it goes wrong.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class RosterImportTests
    {
        [Fact]
        public void ParseKeepsQuotedCommasSkipsTheHeaderAndWarns()
        {
            var result = RosterImport.Parse("Name,Skill\r\n\"Lee, Ann\",7\n,3\n" + new string('x', 151) + "\nBella\n\nBella");
            Assert.Equal(new[] { "Lee, Ann", "Bella", "Bella" }, result.Classes.Single().Students.Select(s => s.Name));
            // Warnings come in line order. The duplicate warning comes last and names the student,
            // not the line.
            Assert.Equal(new[] { "Line 3: empty name; skipped.", "Line 4: name too long; skipped.", "Duplicate name retained: Bella" }, result.Warnings);
            // With no usable student, no class is produced at all.
            Assert.Empty(RosterImport.Parse("Name\n// comment").Classes);
        }

        [Fact]
        public void XlsxReadsTheFirstSheetThroughTheWorkbookRelationshipsWithSharedStrings()
        {
            using (var dir = new TempFolder())
            {
                Directory.CreateDirectory(dir.Path); var path = dir.File("roster.xlsx");
                const string main = "xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'";
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    // Roster is listed first but has sheetId 4 and relationship rId9, so only
                    // following rId9 to sheet4.xml finds it. Reading sheet1.xml or the lowest
                    // sheetId would pick the wrong sheet.
                    TempFolder.Entry(zip, "xl/workbook.xml", "<workbook " + main + " xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><sheets><sheet name='Roster' sheetId='4' r:id='rId9'/><sheet name='Other' sheetId='1' r:id='rId1'/></sheets></workbook>");
                    TempFolder.Entry(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'><Relationship Id='rId1' Target='worksheets/sheet1.xml'/><Relationship Id='rId9' Target='worksheets/sheet4.xml'/></Relationships>");
                    // Shared string 1 is rich text split into two runs, which must be joined.
                    // String 2 appears only on the wrong sheet.
                    TempFolder.Entry(zip, "xl/sharedStrings.xml", "<sst " + main + "><si><t>Name</t></si><si><r><t>陈</t></r><r><t>小明</t></r></si><si><t>Wrong sheet</t></si></sst>");
                    TempFolder.Entry(zip, "xl/worksheets/sheet1.xml", "<worksheet " + main + "><sheetData><row><c r='A1' t='s'><v>2</v></c></row></sheetData></worksheet>");
                    // Row 2 lists an inline string in column AB before A2. Only column A is read,
                    // whatever the cell order.
                    TempFolder.Entry(zip, "xl/worksheets/sheet4.xml", "<worksheet " + main + "><sheetData><row><c r='A1' t='s'><v>0</v></c></row><row><c r='AB2' t='inlineStr'><is><t>Not column A</t></is></c><c r='A2' t='s'><v>1</v></c></row></sheetData></worksheet>");
                }
                // The Name header is skipped, which leaves one student whose name is the joined
                // shared string 1.
                Assert.Equal("陈小明", RosterImport.Parse(RosterImport.Xlsx(path)).Classes.Single().Students.Single().Name);
            }
        }
    }
}
