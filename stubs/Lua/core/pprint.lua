-- Stand-in for the pretty printer core.pprint: writes a value as Lua source.
local M = { defaults = { indent = 2 } }

local keywords = " and break do else elseif end false for function goto if in local nil not or repeat return then true until while "

local function order(a, b)
    if type(a) ~= type(b) then
        return type(a) < type(b)
    end
    return a < b
end

local function format(v, depth)
    if type(v) == "string" then
        return string.format("%q", v)
    elseif type(v) == "number" then
        local s = tostring(v)
        return tonumber(s) == v and s or string.format("%.17g", v)
    elseif type(v) ~= "table" then
        return tostring(v)
    end
    local keys = {}
    for k in pairs(v) do
        keys[#keys + 1] = k
    end
    if #keys == 0 then
        return "{}"
    end
    table.sort(keys, order)
    local pad = string.rep(" ", M.defaults.indent * (depth + 1))
    local lines = {}
    for i, k in ipairs(keys) do
        local key = "[" .. format(k, 0) .. "]"
        if type(k) == "string" and k:match("^[%a_][%w_]*$") and not keywords:find(" " .. k .. " ", 1, true) then
            key = k
        end
        lines[i] = pad .. key .. " = " .. format(v[k], depth + 1)
    end
    return "{\n" .. table.concat(lines, ",\n") .. "\n" .. string.rep(" ", M.defaults.indent * depth) .. "}"
end

function M.pformat(value)
    return format(value, 0)
end

return M
