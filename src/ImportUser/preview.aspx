<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="preview.aspx.cs" Inherits="Web.ImportUser.preview" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>导入预览</title><style>.display_none { display: none; }</style></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:DropDownList ID="DropDownList_Filter" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListFilter_SelectedIndexChanged">
                    <asp:ListItem Value="3" Text="所有数据" />
                    <asp:ListItem Value="1" Text="错误数据" />
                    <asp:ListItem Value="2" Text="可导入数据" />
                </asp:DropDownList>
                <asp:CheckBox ID="CheckBox_RenderImported" runat="server" Text="显示已导入" />
                <asp:LinkButton ID="LinkButton_Import" runat="server" Text="导入" OnClick="LinkButton_Import_Click" />
                <p id="tips"><asp:Literal ID="Litera_tips" runat="server" /></p>
                <p>行错误：<span id="row_error"><asp:Literal ID="tips_row_error" runat="server" /></span>
                    无关联错误：<span id="nonrelation_error"><asp:Literal ID="tips_nonrelation_error" runat="server" /></span>
                    关联错误：<span id="relation_error"><asp:Literal ID="tips_relation_error" runat="server" /></span>
                    警告：<span id="warn"><asp:Literal ID="tips_warn" runat="server" /></span></p>
                <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="Id"
                    OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
                    OnRowDeleting="GridView1_RowDeleting" OnRowDataBound="GridView1_RowDataBound" OnPreRender="GridView1_PreRender">
                    <Columns>
                        <asp:BoundField DataField="stuNum" HeaderText="学号" />
                        <asp:BoundField DataField="name" HeaderText="姓名" />
                        <asp:BoundField DataField="gender" HeaderText="性别" />
                        <asp:BoundField DataField="className" HeaderText="班级" />
                        <asp:TemplateField HeaderText="年级">
                            <ItemTemplate><%# Eval("gradeName") %></ItemTemplate>
                            <EditItemTemplate>
                                <asp:DropDownList ID="DropDownList1" runat="server">
                                    <asp:ListItem Text="初一" /><asp:ListItem Text="初二" /><asp:ListItem Text="初三" />
                                    <asp:ListItem Text="高一" /><asp:ListItem Text="高二" /><asp:ListItem Text="高三" />
                                </asp:DropDownList>
                            </EditItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="schoolName" HeaderText="学校" />
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:LinkButton ID="LinkButton_Edit" runat="server" CommandName="Edit" Text="编辑" />
                                <asp:LinkButton ID="LinkButton_Delete" runat="server" CommandName="Delete" Text="删除" />
                            </ItemTemplate>
                            <EditItemTemplate>
                                <asp:LinkButton ID="LinkButton_Update" runat="server" CommandName="Update" Text="保存" />
                                <asp:LinkButton ID="LinkButton_Cancel" runat="server" CommandName="Cancel" Text="取消" />
                            </EditItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:DetailsView ID="DetailsView1" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
