<%@ Page Language="C#" AutoEventWireup="true" Inherits="DPGateway_DPHoldingView" EnableEventValidation="false" ValidateRequest="false" %>
<%@ Register Assembly="DPHoldingView" Namespace="FTWebControl" TagPrefix="ft" %>
<%@ Register Src="~/UserControls/PopupHeader.ascx" TagPrefix="uc" TagName="PopupHeader" %>
<%@ Register Src="~/UserControls/DPNavigator.ascx" TagPrefix="uc" TagName="DPNavigator" %>
<%@ Register Src="~/UserControls/ScripSearchUC.ascx" TagPrefix="uc" TagName="ScripSearchUC" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <title>DP Holding View</title>
    <script type="text/javascript">
        function OnChangeDPBank(ddl) { var m = document.getElementById('lblDPErrMsg'); if (m) m.innerHTML = ''; return true; }

        function BoxOf(el) {
            return (el.tagName == 'INPUT') ? el : el.getElementsByTagName('input')[0];
        }

        function ParentWithTag(el, tag) {
            while (el && el.tagName != tag) el = el.parentNode;
            return el;
        }

        function SetColumnBoxes(row, col, value) {
            var cell = row.cells[parseInt(col, 10)];
            if (!cell) return;
            var inputs = cell.getElementsByTagName('input');
            for (var i = 0; i < inputs.length; i++) {
                if (inputs[i].type == 'checkbox') inputs[i].checked = value;
            }
        }

        function CheckAllBoxes(chk, col, otherCol) {
            var box = BoxOf(chk);
            var table = ParentWithTag(box, 'TABLE');
            if (!box || !table) return;
            for (var i = 0; i < table.rows.length; i++) {
                SetColumnBoxes(table.rows[i], col, box.checked);
                if (box.checked) SetColumnBoxes(table.rows[i], otherCol, false);
            }
        }

        function CheckRow(chk, col, otherCol) {
            var box = BoxOf(chk);
            var row = ParentWithTag(box, 'TR');
            if (box && row && box.checked) SetColumnBoxes(row, otherCol, false);
        }

        function IntegerOnly(txt) {
            var e = window.event;
            if (!e) return true;
            var key = (e.which !== undefined) ? e.which : e.keyCode;
            if (key > 31 && (key < 48 || key > 57)) {
                if (e.preventDefault) e.preventDefault();
                e.returnValue = false;
                return false;
            }
            return true;
        }
    </script>
</head>
<body>
    <div id="wrapperPopup"></div>
    <form id="frmDPHoldingViewA" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
        <input type="hidden" runat="server" id="hidUserId" />
        <input type="hidden" runat="server" id="hidGroupId" />
        <input type="hidden" runat="server" id="hidUserCode" />
        <input type="hidden" runat="server" id="hidGroupCode" />
        <input type="hidden" runat="server" id="hidManagerId" />
        <input type="hidden" runat="server" id="hidKey" />
        <input type="hidden" runat="server" id="hidProduct" />
        <input type="hidden" runat="server" id="hidBankId" />
        <input type="hidden" runat="server" id="hidHoldCount" />
        <input type="hidden" runat="server" id="hidReturnURL" />
        <input type="hidden" runat="server" id="hidBatchId" />
        <input type="hidden" runat="server" id="hidbDPLevel" />
        <input type="hidden" runat="server" id="hidbCipherLnkEnabled" />
        <input type="hidden" runat="server" id="hidCipherValidity" />
        <input type="hidden" runat="server" id="hidViewHoldBtnCaption" />
        <input type="hidden" runat="server" id="hidISIN" />
        <input type="hidden" runat="server" id="hidScrip" />
        <input type="hidden" runat="server" id="hidCNTURL" />
        <input type="hidden" runat="server" id="hidCNTProduct" />
        <input type="hidden" runat="server" id="hidCSSFileName" />
        <input type="hidden" runat="server" id="hidIsDPVendorMapped" />

        <uc:PopupHeader ID="PopupHeader1" runat="server" />
        <uc:DPNavigator ID="DPMenus1" runat="server" />

        <div id="divGenCipher" runat="server" style="display:none">
            <ft:FTWebLinkButton ID="hpGenerateCipher" runat="server" />
        </div>
        <div id="divDisplayCipher" runat="server" style="display:none">
            <ft:FTWebLabel ID="lblCipherMsg" runat="server" />
            <ft:FTWebLabel ID="Label1" runat="server" />
            <input type="password" runat="server" id="txtOtp" />
            <ft:FTWebButton ID="btnAuth" runat="server" Text="Authenticate" />
            <ft:FTWebButton ID="btnCancl" runat="server" Text="Cancel" />
        </div>

        <div id="dvResp" runat="server">
            <ft:FTWebLabel ID="lblResp" runat="server" />
        </div>

        <table>
            <tr>
                <td><ft:FTWebLabel ID="selectBank" runat="server" Text="DP Bank" /></td>
                <td><asp:DropDownList ID="ddlDPBank" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDPBank_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><ft:FTWebLabel ID="lblDPId" runat="server" Text="Beneficiary Account" /><ft:FTWebLiteral ID="FTWebLiteral2" runat="server" /></td>
                <td><asp:DropDownList ID="ddlClientBeneficiaryId" runat="server" /> <ft:FTWebLabel ID="lblClientBeneficiaryId" runat="server" /></td>
            </tr>
            <tr>
                <td></td>
                <td><ft:FTWebButton ID="btnViewHoldings" runat="server" Text="View Holdings" OnClick="btnViewHoldings_Click" /></td>
            </tr>
        </table>

        <div>
            <ft:FTWebLabel ID="lblErrMsg" runat="server" ForeColor="Red" />
            <ft:FTWebLabel ID="lblDPErrMsg" runat="server" ForeColor="Red" />
        </div>

        <div>
            <uc:ScripSearchUC ID="ScripSearchUC" runat="server" />
            <ft:FTWebButton ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
            <ft:FTWebLabel ID="lblScripName" runat="server" />
            <ft:FTWebLabel ID="lblQty" runat="server" Text="Quantity" />
            <input type="text" runat="server" id="txtQty" />
            <ft:FTWebButton ID="btnPNBHold" runat="server" Text="Hold" OnClick="btnPNBHold_Click" />
            <ft:FTWebLabel ID="lblOTP" runat="server" Text="OTP" />
            <input type="text" runat="server" id="txtOPT" />
            <ft:FTWebButton ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
        </div>

        <table>
            <tr id="trTotalValue" runat="server">
                <td><ft:FTWebLabel ID="lblTotalValueTxt" runat="server" /></td>
                <td><ft:FTWebLabel ID="lblTotalValue" runat="server" /></td>
            </tr>
        </table>

        <div>
            <asp:ImageButton ID="imgbtnExcel" runat="server" ImageUrl="~/images/excel.gif" AlternateText="Excel" OnClick="imgbtnExcel_Click" />
            <asp:ImageButton ID="btnSIBExcel" runat="server" ImageUrl="~/images/excel.gif" AlternateText="Excel" OnClick="btnSIBExcel_Click" />
        </div>

        <asp:GridView ID="gvHoldingView" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" ShowHeader="false"
            EmptyDataText="No holdings" OnRowDataBound="gvHoldingView_RowDataBound" OnPageIndexChanging="gvHoldingView_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate>
                        <table>
                            <tr><td>Scrip</td><td><span runat="server" id="lblScrip"><%# Eval("sScripName") %></span></td></tr>
                            <tr><td>ISIN</td><td><span runat="server" id="lblISIN"><%# Eval("sISINNo") %></span></td></tr>
                            <tr><td>Free Qty</td><td><span runat="server" id="lblDPBalanceQty"><%# Eval("nFreeDPBalanceQty") %></span></td></tr>
                            <tr><td>Blocked Qty</td><td><span runat="server" id="lblDPBlockedQty"><%# Eval("nBlockedQty") %></span></td></tr>
                            <tr><td>Quantity</td><td><asp:TextBox ID="txtQuantity" runat="server" Width="60px" /></td></tr>
                            <tr><td>Segment</td><td><asp:DropDownList ID="ddlSegment" runat="server" /></td></tr>
                            <tr runat="server" id="trBOBVal1"><td>LTP</td><td><%# Eval("nLTP") %></td></tr>
                            <tr runat="server" id="trBOBVal2"><td><span runat="server" id="tdStockVal"></span></td><td><%# Eval("nStockValue") %></td></tr>
                        </table>
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>

        <asp:GridView ID="gvSIBHoldingView" runat="server" AutoGenerateColumns="false" AllowPaging="true" ShowFooter="true"
            OnRowDataBound="gvSIBHoldingView_RowDataBound" OnPageIndexChanging="gvSIBHoldingView_PageIndexChanging">
            <Columns>
                <asp:BoundField DataField="sScripName" HeaderText="Scrip Name" />
                <asp:BoundField DataField="sTotalFree" HeaderText="Total Free" />
                <asp:BoundField DataField="sLTP" HeaderText="LTP" />
                <asp:BoundField DataField="sBuyAvgPrice" HeaderText="Buy Avg Price" />
                <asp:BoundField DataField="sTotalValue" HeaderText="Total Value" />
                <asp:BoundField DataField="sGainLoss" HeaderText="Gain/Loss" />
                <asp:BoundField DataField="sPLPerc" HeaderText="P/L %" />
                <asp:BoundField DataField="sMarketValue" HeaderText="Market Value" />
                <asp:BoundField DataField="sDPAvail" HeaderText="DP Available" />
                <asp:BoundField DataField="sDPBlock" HeaderText="DP Blocked" />
                <asp:BoundField DataField="sDPFree" HeaderText="DP Free" />
                <asp:BoundField DataField="sAvailPool" HeaderText="Pool Available" />
                <asp:BoundField DataField="sBlockedPOOL" HeaderText="Pool Blocked" />
                <asp:BoundField DataField="sFreePOOL" HeaderText="Pool Free" />
                <asp:BoundField DataField="sRecvAvail" HeaderText="Receivable Available" />
                <asp:BoundField DataField="sRecvBlock" HeaderText="Receivable Blocked" />
                <asp:BoundField DataField="sRecvFree" HeaderText="Receivable Free" />
                <asp:BoundField DataField="sTodayAvail" HeaderText="Today Available" />
                <asp:BoundField DataField="sTodayBlock" HeaderText="Today Blocked" />
                <asp:BoundField DataField="sTodayFree" HeaderText="Today Free" />
            </Columns>
        </asp:GridView>

        <div id="divHoldReleaseM" runat="server" style="display:none">
            <input type="radio" runat="server" id="rbHoldRequest" name="rbHoldRelease" value="Hold" /> Hold
            <input type="radio" runat="server" id="rbReleaseRequest" name="rbHoldRelease" value="Release" /> Release
        </div>

        <div>
            <ft:FTWebButton ID="btnHoldRequest" runat="server" Text="Hold" OnClick="btnHoldRequest_Click" />
            <ft:FTWebButton ID="btnReleaseRequest" runat="server" Text="Release" OnClick="btnReleaseRequest_Click" />
            <ft:FTWebButton ID="btnHoldAllRequest" runat="server" Text="Hold All" OnClick="btnHoldRequest_Click" />
            <ft:FTWebButton ID="btnReleaseAllRequest" runat="server" Text="Release All" OnClick="btnReleaseRequest_Click" />
            <ft:FTWebButton ID="btnReleaseSubmit" runat="server" Text="Continue" OnClick="btnReleaseSubmit_Click" />
        </div>

        <div id="divDisclaimer" runat="server">
            <ft:FTWebLiteral ID="tnc" runat="server" />
        </div>
        <div id="CustArea10" runat="server"></div>
    </form>
    <div id="phoenixMessage" style="display:none"><span id="phoenixSuccessMessage"></span></div>
    <script type="text/javascript">
        (function () {
            var url = document.getElementById('hidReturnURL').value;
            if (url != '' && (!window.sessionStorage || window.sessionStorage.getItem('dpReleaseSubmitted') != url)) {
                if (window.sessionStorage) window.sessionStorage.setItem('dpReleaseSubmitted', url);
                document.getElementById('btnReleaseSubmit').click();
            }
        })();
    </script>
</body>
</html>
